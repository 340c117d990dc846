/*
 * Keeps one static, shared picture of trading accounts, margin rows, open positions and order
 * reports, plus an order helper that works on the selected account. A worker thread started by a
 * constructor that finds no trade client clears that state and connects the shared client.
 * TradeAPI_OnAccountUpdate then sorts each callback by data type: it rebuilds accountMap and the
 * account combo, builds margin rows, and merges position rows through AddPositionData into
 * dict_positionData and the bound lists. Execution reports pass through AddReportData into
 * reportDataList. Quote ticks for symbols in m_subSymbolList update prices and market value and
 * call CalculatePL, which also refreshes the account's margin figures. Most keys join BrokerID,
 * '-' and Account, but accountMap joins Account and BrokerID with no separator.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using TCoreAPI;
using TCoreAPI.Define;
using TCTradeWrapperAPILib;
using static TCoreAPI.Trade;
using AccountData = TWBatchOrderBox.AccountData;

namespace BraroVan
{
    /// <summary>
    /// AccountManager.xaml 的互動邏輯
    /// </summary>
    public partial class AccountManager : UserControl
    {
        private const int frac_Delta = 4;
        private const int frac_Gamma = 4;
        private const int frac_Theta = 4;
        private const int frac_Vega = 4;
        private const int frac_Rho = 4;
        private const int frac_IV = 2;
        private const int FutureSecurityType = (int)SecurityType.Future;

        /// <summary>
        /// Shared by every instance. InitTradeAPI assigns it on the worker thread started from a
        /// constructor that found it null. The callbacks and the static PlaceFutureOptionOrder all
        /// read it.
        /// </summary>
        public static TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI = null;
        public static GarviRex.LormeLinAPIEx QuoteAPI = null;
        /// <summary>
        /// The account that orders go to. AccountChanged sets it from accountMap, or to null when
        /// the combo selection has no match. PlaceFutureOptionOrder returns without ordering while
        /// it is null.
        /// </summary>
        public static TCTradeWrapperAPILib.ADIAccount selectedAccount;
        public static readonly string BaseCurrency = "Base";
        /// <summary>
        /// The selected account as BrokerID + '-' + Account, the same form as the AccMask passed to
        /// TradeAPI_OnAccountUpdate. Position updates compare the two to decide whether a symbol's
        /// quotes are subscribed.
        /// </summary>
        public static string strSelectedAccount = "";

        //資金資訊
        public static ConcurrentDictionary<string, ADIAccount> accountMap = new ConcurrentDictionary<string, ADIAccount>();
        /// <summary>
        /// Execution reports keyed by the report ID string as it was received.
        /// TradeAPI_OnReportReset refills it completely, and DoAccountUpdate drops entries of
        /// accounts that left accountMap.
        /// </summary>
        public static Dictionary<string, RPTExecutionReport> reportMap = new Dictionary<string, RPTExecutionReport>();
        /// <summary>
        /// One margin row per account, keyed BrokerID + '-' + Account. CalculatePL looks rows up
        /// here to refresh account-level P/L, market value and risk after each price change.
        /// </summary>
        public static Dictionary<string, MarginData> dict_marginData = new Dictionary<string, MarginData>();
        /// <summary>
        /// Margin rows keyed BrokerID-Account-CurrencyToClient-CurrencyToSystem. The margin branch
        /// first removes every key that starts with that text, then stores the row again under the
        /// same key.
        /// </summary>
        public static Dictionary<string, MarginData> List_marginData = new Dictionary<string, MarginData>();

        //委託回報
        public static Dictionary<string, PositionData> dict_positionData = new Dictionary<string, PositionData>();
        /// <summary>
        /// Account names keyed Account + BrokerID with no separator. Cleared and refilled together
        /// with accountMap on each account-list update.
        /// </summary>
        public static Dictionary<string, string> dict_accountName = new Dictionary<string, string>();

        /// <summary>
        /// Report rows keyed by ReportID. It also holds NOTE-type reports that never appear in
        /// reportDataList, so later reports carrying the same ID update one row instead of adding
        /// another.
        /// </summary>
        public static Dictionary<string, ReportData> ReportIDList = new Dictionary<string, ReportData>();
        /// <summary>
        /// Items of the account combo. Only accounts whose Status is 2 are added, in accountMap's
        /// enumeration order, and the list is rebuilt on every account-list update.
        /// </summary>
        public static ObservableCollection<AccountData> accountDataList = new ObservableCollection<AccountData>();
        public static ObservableCollection<ReportData> reportDataList = new ObservableCollection<ReportData>();
        /// <summary>
        /// Bound position rows. The same objects also sit in dict_positionData under BrokerID + '-'
        /// + Account + Symbol, so every removal has to touch both collections.
        /// </summary>
        public static ObservableCollection<PositionData> positionDataList = new ObservableCollection<PositionData>();
        /// <summary>
        /// Extra rows for positions with a SpreadType. Each is a Clone of a position row, labelled
        /// from a SpreadType resource, and is found again by matching BrokerID, Account and Symbol.
        /// </summary>
        public static ObservableCollection<PositionData> mutilpositionDataList = new ObservableCollection<PositionData>();
        public static ObservableCollection<MarginData> marginDataList = new ObservableCollection<MarginData>();
        /// <summary>
        /// Its Show flag drives a no-data indicator. The POSITION handler makes it visible only
        /// when a query reports -100 items while no position rows exist, and collapses it for any
        /// other query result.
        /// </summary>
        public static PosSearch pSearch = new PosSearch();
        /// <summary>
        /// Int32.MinValue stands for an absent quantity from the trade client, and position parsing
        /// counts such a quantity as 0. For example, TodayLongQty 3 with TodayShortQty equal to
        /// this value gives a today quantity of 3 - 0 = 3.
        /// </summary>
        public static int INT_NO_VALUE
        {
            get
            {
                return System.Int32.MinValue;

            }
        }

        //商品唯一code 用於快速比較
        private List<string> m_subSymbolList = new List<string>();
        public static Dictionary<string, decimal> m_dict_AccPL = new Dictionary<string, decimal>();


        public AccountManager()
        {
            InitializeComponent();

            //資金頁面
            //combo資金帳號下拉
            comboAccount.ItemsSource = accountDataList;
            // A click on the combo while it has no items opens the login form instead of an empty
            // drop-down; see Combobox_PreviewMouseLeftButtonDown.
            comboAccount.PreviewMouseLeftButtonDown += Combobox_PreviewMouseLeftButtonDown;

            // Messages for these two groups arrive in OnFrameworkMessageEx, which tells them apart
            // by the group name.
            I4Framework.Func.RegisterMessage(this, "KeyTrader_QueryMarginData", false);
            I4Framework.Func.RegisterMessage(this, "KeyTrader_ChangeAccount", false);

            // Shared state is cleared on a worker thread only while no trade API is set yet; then
            // the shared trade client is connected with this panel's handlers.
            if (TradeAPI == null)
            {
                new Thread(() => { ResetAccountData(); InitTradeAPI(); }).Start();
            }
            if (QuoteAPI == null)
            {
                new Thread(ConnectQuote).Start();
            }
        }
        #region 商品UI
        #region 資金帳號
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        { }
        //控制 account下拉
        #region Combobox_PreviewMouseLeftButtonDown
        private void Combobox_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only an empty combo is intercepted, meaning no account has reached accountDataList
            // yet. With items, the click is left alone and the drop-down opens as usual.
            if (comboAccount.Items.Count == 0)
            {
                // Handled stops the empty drop-down from opening while the login form is
                // requested.
                e.Handled = true;

                string newAppSource = "";
                //若為新頁面form style 開啟
                string buser = I4Framework.Func.GetAppGlobalPermanentData("NewAppManager", "0", false).ToString();
                if (buser == "1" || buser == "2")
                {
                    newAppSource = "3,1";
                }
                else
                {
                    newAppSource = "3";
                }

                //新原 開 login 傳品選項
                string loadMsg = newAppSource + " " + (Application.Current.MainWindow.Left + (Application.Current.MainWindow.ActualWidth / 2)) + "," + (Application.Current.MainWindow.Top + (Application.Current.MainWindow.ActualHeight / 2));

                // The message text is the chosen code, a space, then the centre of the main window
                // as x,y. For example, a window at Left 100 and Top 50 with size 800 by 600 gives
                // '3 500,350', or '3,1 500,350' for the other setting.
                I4Framework.Func.SendMessage(this, MessageType.OpenForm, loadMsg, "I4_ShowMainWindow");
            }
        }
        #endregion
        #region combobox_PreviewMouseWheel
        private void combobox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the preview event handled keeps wheel turns from reaching the combo, so
            // scrolling over it never changes the selected account.
            e.Handled = true;
        }
        #endregion
        #region combobox_PreviewKeyDown
        private void combobox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The combo also gets no keyboard input. The account therefore changes only by mouse
            // selection or by a KeyTrader_ChangeAccount message.
            e.Handled = true;
        }
        #endregion
        #endregion
        #region 訂閱
        /// <summary>
        /// Subscribes quotes and Greeks only for symbols whose text after the first dot has '.' as
        /// its second character. 'TC.F.X' leaves 'F.X' and is subscribed, while 'TC.F2.X' leaves
        /// 'F2.X' and is skipped. Callers keep m_subSymbolList up to date themselves; this method
        /// never touches it.
        /// </summary>
        private void DoSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null)
                return;
            // With no dot, IndexOf gives -1 and the whole symbol is tested. There must be at least
            // two characters after the first dot, or the index below throws to the caller.
            string Symbol_Len = symbol.Substring(symbol.IndexOf(".") + 1);
            //只訂組合單
            if (Symbol_Len[1] != '.')
                return;
            TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)SecurityType.Future, symbol);
            TCoreAPI.Quote.SubGreeks(QuoteAPI, symbol, "");
            I4Framework.Func.SystemLogger(LogStatus.Trace, this, "SubSymbol= " + symbol);
        }
        /// <summary>
        /// Mirrors DoSubSymbol with the same symbol filter. A symbol that was never subscribed
        /// because of the filter is therefore also never unsubscribed here.
        /// </summary>
        private void DoUnSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null)
                return;
            string Symbol_Len = symbol.Substring(symbol.IndexOf(".") + 1);
            //只訂組合單
            if (Symbol_Len[1] != '.')
                return;
            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)SecurityType.Future, symbol);
            TCoreAPI.Quote.UnSubGreeks(QuoteAPI, symbol);
            I4Framework.Func.SystemLogger(LogStatus.Trace, this, "UNSubSymbol= " + symbol);
        }
        #endregion
        #endregion
        #region KeyTrader
        #region OnFrameworkMessageEx
        /// <summary>
        /// Handles the groups registered in the constructor. KeyTrader_QueryMarginData passes its
        /// text to GetMarginData, where a null payload becomes an empty string and so queries every
        /// account.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            if (Group.ToString() == "KeyTrader_QueryMarginData")
            {
                string strAccount = MsgData == null ? "" : MsgData.ToString();
                GetMarginData(strAccount);
            }
            else if (Group.ToString() == "KeyTrader_ChangeAccount")
            {
                // Selects the combo item whose "BrokerID-Account" equals the message text. An
                // unknown account leaves the selection unchanged.
                if (comboAccount.Items.Count > 0)
                {
                    int idx = -1;
                    // A payload that is not a string gives null. Null matches no item, so the
                    // selection stays as it was.
                    string acc = MsgData as string;
                    for (int i = 0; i < accountDataList.Count; i++)
                    {
                        // Combo items are compared in BrokerID-Account form, unlike the
                        // Account+BrokerID keys of accountMap. Setting SelectedIndex to a
                        // different index raises SelectionChanged, which runs AccountChanged.
                        if (accountDataList[i].BrokerID + "-" + accountDataList[i].Account == acc)
                        {
                            idx = i;
                            break;
                        }
                    }
                    if (idx >= 0)
                    {
                        comboAccount.SelectedIndex = idx;
                    }
                }
            }
        }
        #endregion
        #region GetMarginData
        /// <summary>
        /// Asks the trade client for margin data of every account, or only of the account whose
        /// accountMap key, Account followed by BrokerID, equals strAccount. A BrokerID-Account
        /// string matches nothing here. The margin rows themselves are built in the
        /// ACCOUNT_DATA_TYPE_MARGIN branch of TradeAPI_OnAccountUpdate.
        /// </summary>
        private void GetMarginData(string strAccount = "")
        {
            try
            {
                foreach (string Account in accountMap.Keys)
                {
                    if (strAccount == "" || strAccount == Account)           //若無 strAccount 帶入則直接同步所有帳號,否則則同步選擇帳號
                    {
                        TCTradeWrapperAPILib.ADIAccount accout = accountMap[Account];

                        // One request per matching account. An exception is logged and ends the
                        // loop, so later accounts are not requested in that call.
                        TradeAPI.QueryAccountData((int)TCTradeWrapperAPILib.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_MARGIN, accout.BrokerID, accout.Account);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
        #region AccountChanged
        /// <summary>
        /// Rebuilds quote subscriptions for the account now shown in the combo. Every tracked
        /// symbol is unsubscribed, then each position symbol of the new account is subscribed once.
        /// selectedAccount and strSelectedAccount change only when the account is found. A missing
        /// selection sets selectedAccount to null but leaves strSelectedAccount unchanged.
        /// </summary>
        private void AccountChanged()
        {
            try
            {
                string account = null;
                if (comboAccount.SelectedValue != null)
                {
                    // SelectedValue followed by BrokerID must reproduce the accountMap key
                    // Account+BrokerID. The combo's selected value therefore has to be the account
                    // number itself.
                    account = comboAccount.SelectedValue.ToString();

                    AccountData itemInfo = (comboAccount.SelectedItem as AccountData);
                    account += itemInfo.BrokerID.ToString();

                }
                if (account != null && accountMap.ContainsKey(account))
                {
                    ADIAccount adiAccount = accountMap[account];
                    if (adiAccount != null)
                    {
                        // The not-logged-in text is hidden only here. It becomes visible again
                        // only from the catch below, and only when accountMap is empty at that
                        // moment.
                        text_notLogin.Visibility = Visibility.Collapsed;
                        // Every tracked symbol is released, including future symbols that
                        // QuoteAPI_OnQuoteData added. Symbols rejected by the DoUnSubSymbol filter
                        // are only cleared from the list.
                        foreach (var symbol in m_subSymbolList.ToList()) DoUnSubSymbol(symbol);
                        m_subSymbolList.Clear();

                        selectedAccount = adiAccount;
                        strSelectedAccount = adiAccount.BrokerID + "-" + adiAccount.Account;
                        foreach (PositionData data in dict_positionData.Values)
                        {
                            // Rows are matched on BrokerID-Account. The Contains check keeps one
                            // subscription per symbol even when several rows share that symbol.
                            if (data.BrokerID + "-" + data.Account == strSelectedAccount)
                            {
                                if (!m_subSymbolList.Contains(data.Symbol))
                                {
                                    m_subSymbolList.Add(data.Symbol);
                                    DoSubSymbol(data.Symbol);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // An unknown or empty selection leaves no account for PlaceFutureOptionOrder
                    // to use.
                    selectedAccount = null;
                }
            }
            catch (Exception ex)
            {
                if (accountMap.Count == 0)
                    text_notLogin.Visibility = Visibility.Visible;

                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
        #region 資金帳號ComboBox SelectionChanged
        private void comboAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AccountChanged();
        }
        #endregion
        #endregion
        #region TradeAPI_OnInstrumentInfoUpdate
        /// <summary>
        /// Recalculates each position's cost on a new thread, so the callback returns without
        /// waiting for the pass. An exception ends the pass and is logged.
        /// </summary>
        private void TradeAPI_OnInstrumentInfoUpdate()
        {
            I4Framework.Func.SystemLogger(LogStatus.Trace, this, "[TradeAPI_OnInstrumentInfoUpdate]");
            new Thread(() =>
            {
                try
                {
                    foreach (PositionData data in positionDataList)
                    {
                        data.CalcCost();
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }).Start();
        }
        #endregion
        #region CalcPL
        private void CalcPL()
        {
        }
        #endregion

        #region QuoteReceived

        //商品及委託回報接收
        #region ADIAccount
        private void DoAccountUpdate()
        {
            // Queued on the UI thread without waiting. It drops margin, position, spread and
            // report rows whose Account + BrokerID is no longer in accountMap, so rows of vanished
            // accounts go after each account-list update. Each pass walks an array copy, so
            // removing items from the live collection does not disturb the loop.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
            {
                try
                {
                    foreach (MarginData mdata in marginDataList.ToArray())
                    {
                        if (!accountMap.ContainsKey(mdata.Account + mdata.BrokerID))
                        {
                            marginDataList.Remove(mdata);

                            // The list is tested with the accountMap key order, Account then
                            // BrokerID. dict_marginData uses BrokerID-Account, which is why a
                            // second key is built here.
                            string key = mdata.BrokerID + "-" + mdata.Account;
                            dict_marginData.Remove(key);
                        }
                    }

                    PositionData[] positionDatas = positionDataList.ToArray();
                    for (int i = 0; i < positionDatas.Length; i++)
                    {
                        PositionData data = positionDatas[i];
                        if (!accountMap.ContainsKey(data.Account + data.BrokerID))
                        {
                            positionDataList.Remove(data);

                            // The position key has no separator before the symbol. For example,
                            // BrokerID 'B', Account '1' and Symbol 'S' give 'B-1S'.
                            var key = data.BrokerID + "-" + data.Account + data.Symbol;

                            dict_positionData.Remove(key);
                            var findmpd = mutilpositionDataList.FirstOrDefault(x => (x.BrokerID == data.BrokerID && x.Account == data.Account && x.Symbol == data.Symbol));
                            if (findmpd != null)
                                mutilpositionDataList.Remove(findmpd);
                        }
                    }
                    foreach (ReportData rdata in reportDataList.ToArray())
                    {
                        if (!accountMap.ContainsKey(rdata.Account + rdata.BrokerID))
                        {
                            reportDataList.Remove(rdata);
                            // The row leaves both the shown list and the ID index. reportMap is
                            // keyed by the received ID, so only an entry whose key equals ReportID
                            // is removed.
                            ReportIDList.Remove(rdata.ReportID);
                            reportMap.Remove(rdata.ReportID);
                        }
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            });
        }
        #endregion
        #region ADI On帳號
        /// <summary>
        /// Handles trade-client account callbacks by data type. ACCOUNT rebuilds accountMap and the
        /// combo, MARGIN builds margin rows, and REALTIME_POSITION and POSITION merge position rows
        /// and drop missing ones. The other listed types are ignored. Items are read by index 0 to
        /// itemCount-1 through GetAccountData, and AccMask is matched against BrokerID + '-' +
        /// Account of existing rows.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            try
            {
                I4Framework.Func.SystemLogger(LogStatus.Trace, this, "[TradeAPI_OnAccountUpdate] DataType=" + dataType + " AccMask=" + AccMask + " ItemCount=" + itemCount);

                switch ((TCTradeWrapperAPILib.ACCOUNT_DATA_TYPE)dataType)
                {
                    #region ACCOUNT_DATA_TYPE_ACCOUNT
                    case TCTradeWrapperAPILib.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_ACCOUNT:
                        I4Framework.Func.SystemLogger(LogStatus.Trace, this, "[TradeAPI_OnAccountUpdate] ....................ACCOUNT_DATA_TYPE_ACCOUNT itemCount=" + itemCount + " AccMask=" + AccMask);


                        // selectname captures the combo's current account as Account+BrokerID
                        // before accountMap is cleared, so that selection can be restored once the
                        // list is rebuilt.
                        string selectname = "";
                        if (comboAccount.Items.Count > 0)
                        {
                            // A blocking Invoke at Send priority reads the combo on the UI thread,
                            // and it finishes before this thread clears accountMap below.
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)delegate ()
                            {
                                string account = comboAccount.SelectedValue.ToString();
                                AccountData itemInfo = (comboAccount.SelectedItem as AccountData);
                                account += itemInfo.BrokerID.ToString();

                                if (account != null && accountMap.ContainsKey(account))
                                {
                                    ADIAccount adiAccount = accountMap[account];
                                    if (adiAccount != null)
                                    {
                                        selectname = adiAccount.Account + adiAccount.BrokerID;
                                    }
                                }
                            });
                        }

                        try
                        {
                            // Clearing first means an account missing from this batch disappears
                            // from accountMap. DoAccountUpdate later removes its margin, position
                            // and report rows.
                            accountMap.Clear();
                            dict_accountName.Clear();

                            I4Framework.Func.SystemLogger(LogStatus.Trace, this, "[TradeAPI_OnAccountUpdate] itemCount=" + itemCount);
                            for (int i = 0; i < itemCount; i++)
                            {
                                TCTradeWrapperAPILib.ADIAccount adiAccount = new TCTradeWrapperAPILib.ADIAccount();
                                // Only items the client returns 1 for are stored. The key is
                                // Account followed by BrokerID, so one account number at two
                                // brokers gives two entries.
                                if (TradeAPI.GetAccountData(dataType, i, "", adiAccount) == 1)
                                {
                                    accountMap[adiAccount.Account + adiAccount.BrokerID] = adiAccount;
                                    dict_accountName[adiAccount.Account + adiAccount.BrokerID] = adiAccount.AccountName;
                                    I4Framework.Func.SystemLogger(LogStatus.Trace, this, "[TradeAPI_OnAccountUpdate] account = " + adiAccount.Account);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }

                        //等待Login階段完成,避免removelist出錯
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                        {
                            try
                            {
                                accountDataList.Clear();
                                foreach (string s in accountMap.Keys)
                                {
                                    // Only accounts with Status 2 reach the combo. Others stay in
                                    // accountMap and can still be targeted by margin queries and
                                    // position callbacks.
                                    if (accountMap[s].Status == 2)
                                        accountDataList.Add(new AccountData(accountMap[s].Account, accountMap[s].AccountName, accountMap[s].BrokerID, accountMap[s].AccountType, accountMap[s].GetStringItem("Region"), false));
                                }
                                // When the earlier selection is still in accountMap, the row with
                                // selectedAccount's Account is reselected. Matching uses Account
                                // only, so the first row with that number wins even if it belongs
                                // to another broker.
                                if (selectname != "" && AccountManager.selectedAccount != null && accountMap.ContainsKey(selectname))
                                {
                                    AccountData accountData = accountDataList.FirstOrDefault((p) => p.Account == AccountManager.selectedAccount.Account);
                                    if (accountData != null)
                                    {
                                        comboAccount.SelectedIndex = accountDataList.IndexOf(accountData);
                                    }

                                }
                                else
                                {
                                    {
                                        // Otherwise the first row is chosen. AccountChanged runs
                                        // here directly, and also through SelectionChanged when
                                        // the index actually changes, so subscriptions follow the
                                        // new first row.
                                        comboAccount.SelectedIndex = 0;

                                        AccountChanged();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        });
                        // Queued after the combo is rebuilt, to prune rows of accounts that left
                        // accountMap.
                        DoAccountUpdate();
                        // Broadcasts strSelectedAccount in BrokerID-Account form on
                        // KeyTrader_ChangeAccount, the same group this control registers for in
                        // its constructor. The blocking Invoke above has already run any
                        // AccountChanged call, so the value reflects the rebuilt selection.
                        I4Framework.Func.SendMessage(null, MessageType.OpenForm, AccountManager.strSelectedAccount, "KeyTrader_ChangeAccount");
                        break;
                    #endregion
                    #region ACCOUNT_DATA_TYPE_MARGIN
                    // Builds or refreshes one MarginData per returned item. Raw amounts are
                    // divided by 1,000,000 and formatted with 'N', and long.MinValue shows as
                    // empty text. The open-equity, today-P/L, market-value and risk figures are
                    // then recomputed from the current position rows.
                    case TCTradeWrapperAPILib.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_MARGIN:
                        try
                        {
                            I4Framework.Func.SystemLogger(LogStatus.Trace, this, "[TradeAPI_OnAccountUpdate] ....................ACCOUNT_DATA_TYPE_MARGIN itemCount=" + itemCount + " AccMask=" + AccMask);

                            string LoginID;
                            string Account;
                            string BrokerID;
                            for (int i = 0; i < itemCount; i++)
                            {
                                TCTradeWrapperAPILib.ADIMargin adiMargin = new TCTradeWrapperAPILib.ADIMargin();
                                if (TradeAPI.GetAccountData(dataType, i, AccMask, adiMargin) == 1)
                                {
                                    bool hasBase = false;

                                    // Every stored key starting with
                                    // BrokerID-Account-CurrencyToClient-CurrencyToSystem is
                                    // dropped. The row is stored again under that key further
                                    // down.
                                    foreach (string key in List_marginData.Keys.ToList())
                                    {
                                        if (key.StartsWith(adiMargin.BrokerID + "-" + adiMargin.Account + "-" + adiMargin.CurrencyToClient + "-" + adiMargin.CurrencyToSystem))
                                        {
                                            List_marginData.Remove(key);
                                        }
                                    }

                                    LoginID = adiMargin.LoginID;
                                    Account = adiMargin.Account;
                                    BrokerID = adiMargin.BrokerID;

                                    MarginData myData = null;

                                    //資金沒有 就新增一筆
                                    string key2 = adiMargin.BrokerID + "-" + adiMargin.Account;
                                    // An existing row is reused only when both its currencies
                                    // match the item. A row in another currency gets a new
                                    // MarginData, which then replaces the one stored for the
                                    // account, so dict_marginData holds the latest new row per
                                    // account.
                                    if (dict_marginData.ContainsKey(key2))
                                    {
                                        MarginData data = dict_marginData[key2];
                                        if (data.CurrencyToClient == adiMargin.CurrencyToClient && data.CurrencyToSystem == adiMargin.CurrencyToSystem)
                                        {
                                            myData = data;
                                        }
                                    }

                                    if (myData == null)
                                    {
                                        myData = new MarginData("", adiMargin.LoginID, adiMargin.Account, "", "", "", "", "", "", "", "", "", "", "", "", "",
                                            "", "", "", "", "", "", "");
                                        // hasBase is reset to false for each item, so this branch
                                        // runs for every newly created row. The row is stored as
                                        // the account's row and added to the bound list through a
                                        // blocking Invoke before its values are filled.
                                        if (adiMargin.CurrencyToClient == "BaseCurrency" || hasBase == false)
                                        {
                                            hasBase = true;
                                            dict_marginData[key2] = myData;

                                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                                            {
                                                try
                                                {
                                                    marginDataList.Add(myData);
                                                }
                                                catch (Exception ex)
                                                {
                                                    I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                                }
                                            });
                                        }
                                    }

                                    // Store the row under its full currency key, whether the row
                                    // is new or reused.
                                    List_marginData[adiMargin.BrokerID + "-" + adiMargin.Account + "-" + adiMargin.CurrencyToClient + "-" + adiMargin.CurrencyToSystem] = myData;

                                    #region 轉換數值
                                    long BeginningBalance = adiMargin.BeginningBalance;
                                    long PreCredit = adiMargin.PreCredit;
                                    long PreMortgage = adiMargin.PreMortgage;
                                    long Mortgage = adiMargin.Mortgage;
                                    long Deposit = adiMargin.Deposit;
                                    long Withdraw = adiMargin.Withdraw;
                                    long EndingBalance = adiMargin.EndingBalance;
                                    decimal GrossPL = (decimal)adiMargin.GrossPL;
                                    long GrossOptionPL = 0;
                                    // GrossOptionPL arrives as text. A missing or non-numeric
                                    // value leaves 0, which shows as 0.00 rather than empty.
                                    Int64.TryParse(adiMargin.GetItemData("GrossOptionPL"), out GrossOptionPL);
                                    decimal OpenTradeEquity = (decimal)adiMargin.OpenTradeEquity;
                                    long Commission = adiMargin.Commissions;
                                    long CurrMargin = adiMargin.CurrMargin;
                                    long FrozenMargin = adiMargin.FrozenMargin;
                                    long FrozenCommission = adiMargin.FrozenCommission;
                                    long FrozenCash = adiMargin.FrozenCash;
                                    long Credit = adiMargin.Credit;
                                    long ExcessEquity = adiMargin.ExcessEquity;
                                    long ReserveBalance = adiMargin.ReserveBalance;
                                    long WithdrawQuota = adiMargin.WithdrawQuota;
                                    long PreMargin = adiMargin.PreMargin;
                                    long OptionPremium = adiMargin.OptionPremium;
                                    long CashIn = adiMargin.CashIn;
                                    long DeliveryMargin = adiMargin.DeliveryMargin;

                                    myData.BrokerID = adiMargin.BrokerID;
                                    // For example, a BeginningBalance of 123456789 becomes
                                    // 123.456789 and shows as '123.46' with the current culture's
                                    // separators. long.MinValue shows as an empty string.
                                    myData.BeginningBalance = (BeginningBalance == long.MinValue) ? "" : ((decimal)BeginningBalance / 1000000).ToString("N");
                                    myData.PreCredit = (PreCredit == long.MinValue) ? "" : ((decimal)PreCredit / 1000000).ToString("N");
                                    myData.PreMortgage = (PreMortgage == long.MinValue) ? "" : ((decimal)PreMortgage / 1000000).ToString("N");
                                    myData.Mortgage = (Mortgage == long.MinValue) ? "" : ((decimal)Mortgage / 1000000).ToString("N");
                                    myData.Deposit = (Deposit == long.MinValue) ? "" : ((decimal)Deposit / 1000000).ToString("N");
                                    myData.Withdraw = (Withdraw == long.MinValue) ? "" : ((decimal)Withdraw / 1000000).ToString("N");
                                    myData.EndingBalance = (EndingBalance == long.MinValue) ? "" : ((decimal)EndingBalance / 1000000).ToString("N");
                                    // GrossPL and OpenTradeEquity are held as decimals, so the
                                    // long.MinValue test is made after converting that sentinel to
                                    // decimal.
                                    myData.GrossPL = (GrossPL == (decimal)long.MinValue) ? "" : (GrossPL / 1000000).ToString("N");
                                    myData.GrossOptionPL = (GrossOptionPL == long.MinValue) ? "" : ((decimal)GrossOptionPL / 1000000).ToString("N");
                                    myData.OpenTradeEquity = (OpenTradeEquity == (decimal)long.MinValue) ? "" : (OpenTradeEquity / 1000000).ToString("N");
                                    myData.Commission = (Commission == long.MinValue) ? "" : ((decimal)Commission / 1000000).ToString("N");
                                    myData.CurrMargin = (CurrMargin == long.MinValue) ? "" : ((decimal)CurrMargin / 1000000).ToString("N");
                                    myData.FrozenMargin = (FrozenMargin == long.MinValue) ? "" : ((decimal)FrozenMargin / 1000000).ToString("N");
                                    myData.FrozenCommission = (FrozenCommission == long.MinValue) ? "" : ((decimal)FrozenCommission / 1000000).ToString("N");
                                    myData.FrozenCash = (FrozenCash == long.MinValue) ? "" : ((decimal)FrozenCash / 1000000).ToString("N");
                                    myData.Credit = (Credit == long.MinValue) ? "" : ((decimal)Credit / 1000000).ToString("N");
                                    myData.ExcessEquity = (ExcessEquity == long.MinValue) ? "" : ((decimal)ExcessEquity / 1000000).ToString("N");
                                    myData.ReserveBalance = (ReserveBalance == long.MinValue) ? "" : ((decimal)ReserveBalance / 1000000).ToString("N");
                                    myData.WithdrawQuota = (WithdrawQuota == long.MinValue) ? "" : ((decimal)WithdrawQuota / 1000000).ToString("N");
                                    myData.PreMargin = (PreMargin == long.MinValue) ? "" : ((decimal)PreMargin / 1000000).ToString("N");
                                    myData.DeliveryMargin = (DeliveryMargin == long.MinValue) ? "" : ((decimal)DeliveryMargin / 1000000).ToString("N");
                                    myData.CurrencyToClient = adiMargin.CurrencyToClient;
                                    myData.CurrencyToSystem = adiMargin.CurrencyToSystem;
                                    myData.OptionPremium = (OptionPremium == long.MinValue) ? "" : ((decimal)OptionPremium / 1000000).ToString("N");

                                    // MarginLevel text that is empty or equal to long.MinValue
                                    // shows '0.00%', and any other number gets '%' appended. A
                                    // non-numeric value makes decimal.Parse throw; the catch below
                                    // logs it and skips the remaining items of this batch.
                                    myData.Risk = adiMargin.GetItemData("MarginLevel");
                                    if (myData.Risk.Length < 1 || decimal.Parse(myData.Risk) == (decimal)long.MinValue)
                                        myData.Risk = "0.00%";
                                    else
                                        myData.Risk += "%";

                                    myData.CashIn = (CashIn == long.MinValue) ? "" : ((decimal)CashIn / 1000000).ToString("N");
                                    #endregion

                                    #region 計算數值

                                    #region 計算 Gross P/L 使用自己算的值
                                    // OpenTradeEquity is rebuilt from this account's position rows
                                    // instead of keeping the API value formatted above. Symbols
                                    // containing '^' are left out of all three sums.
                                    OpenTradeEquity = 0;
                                    decimal FutOpenTradeEquity = 0;
                                    decimal OptOpenTradeEquity = 0;
                                    foreach (PositionData pm in dict_positionData.Values)
                                    {
                                        if (
    pm.BrokerID == myData.BrokerID &&
    pm.Account == myData.Account &&
    !(pm.Symbol.Contains("^"))
    )
                                        {

                                            decimal ExchangeRate = 0;
                                            // Each row's currency is converted to the account's
                                            // CurrencyToSystem. A rate that does not parse leaves
                                            // 0 and the multiplication is then skipped, so that
                                            // row's value is added unconverted.
                                            decimal.TryParse(TCoreAPI.Util.GetCurrencyExchangeRate(pm.Currency + "/" + myData.CurrencyToSystem), out ExchangeRate);

                                            decimal TempPL = 0;
                                            if (pm.PL != null && pm.PL.Length > 0 && decimal.TryParse(pm.PL, out TempPL))
                                            {
                                                if (ExchangeRate > 0)
                                                    TempPL *= ExchangeRate;

                                                OpenTradeEquity += TempPL;

                                                // Futures, meaning symbols starting with 'TC.F.',
                                                // also add their converted P/L to
                                                // FutOpenTradeEquity.
                                                if (pm.Symbol.IndexOf("TC.F.") == 0)
                                                    FutOpenTradeEquity += TempPL;
                                            }

                                            TempPL = 0;
                                            // Options, meaning symbols starting with 'TC.O.', add
                                            // their converted market value, not their P/L, to
                                            // OptOpenTradeEquity.
                                            if (pm.Symbol.IndexOf("TC.O.") == 0 && (pm.MarketValue != null && pm.MarketValue.Length > 0) && decimal.TryParse(pm.MarketValue, out TempPL))
                                            {
                                                if (ExchangeRate > 0)
                                                    TempPL *= ExchangeRate;

                                                OptOpenTradeEquity += TempPL;
                                            }

                                        }
                                    }

                                    myData.OpenTradeEquity = OpenTradeEquity.ToString("N");
                                    myData.FutOpenTradeEquity = FutOpenTradeEquity.ToString("N");
                                    #endregion

                                    #region 計算今日損益 使用api gross + 期貨bid ask 損益
                                    decimal GrossPLCal = 0;
                                    decimal IDynamicCal = 0;
                                    decimal MarketValueCal = 0;
                                    double Risk = 0;
                                    decimal.TryParse(myData.GrossPL, out GrossPLCal);
                                    // FutureTodayPL adds the API GrossPL to the futures open P/L.
                                    // For example, GrossPL '1,000.00' and futures P/L 250 give
                                    // '1,250.00'. An empty GrossPL parses as 0.
                                    myData.FutureTodayPL = (GrossPLCal + FutOpenTradeEquity).ToString("N");

                                    // MarketValue is the account's Dynamic text, parsed with 0 on
                                    // failure, plus the option market value summed above.
                                    decimal.TryParse(myData.Dynamic, out IDynamicCal);
                                    MarketValueCal = IDynamicCal + OptOpenTradeEquity;
                                    myData.MarketValue = MarketValueCal.ToString("N");

                                    // RefRisk is CurrMargin divided by MarketValue, times 100.
                                    // CurrMargin 50 and MarketValue 200 give '25.00%'. An empty
                                    // CurrMargin gives 0, and a zero MarketValue makes the double
                                    // division return Infinity or NaN instead of throwing.
                                    Risk = string.IsNullOrWhiteSpace(myData.CurrMargin) ? 0 : (Convert.ToDouble(myData.CurrMargin) / (double)MarketValueCal * 100.0);
                                    myData.RefRisk = Risk.ToString("F2") + "%";
                                    #endregion

                                    myData.CalExcessEquity();
                                    #endregion

                                    I4Framework.Func.SystemLogger(LogStatus.Trace, this, new[] { "[Update Margin Data] ●[BeginningBalance]" + myData.BeginningBalance + " ●[PreCredit]" + myData.PreCredit + " ●[PreMortgage]" + myData.PreMortgage + " ●[Mortgage]" + myData.Mortgage + " ●[Deposit]" + myData.Deposit + " ●[Withdraw]" + myData.Withdraw + " ●[EndingBalance]" + myData.EndingBalance + " ●[GrossPL]" + myData.GrossPL + " ●[GrossOptionPL]" + myData.GrossOptionPL + " ●[OpenTradeEquity]" + myData.OpenTradeEquity + " ●[Commission]" + myData.Commission + " ●[CurrMargin]" + myData.CurrMargin + " ●[FrozenMargin]" + myData.FrozenMargin + " ●[FrozenCommission]" + myData.FrozenCommission + " ●[FrozenCash]" + myData.FrozenCash + " ●[Credit]" + myData.Credit + " ●[ExcessEquity]" + myData.ExcessEquity + " ●[ReserveBalance]" + myData.ReserveBalance + " ●[WithdrawQuota]" + myData.WithdrawQuota + " ●[PreMargin]" + myData.PreMargin + " ●[CurrencyToClient]" + adiMargin.CurrencyToClient + " ●[CurrencyToSystem]" + adiMargin.CurrencyToSystem + " ●[OptionPremium]" + adiMargin.OptionPremium + " ●[MarginLevel]" + myData.Risk });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                        // Sent after the whole batch, even when an item failed, so listeners
                        // refresh with whatever rows were stored.
                        I4Framework.Func.SendMessage(this, MessageType.OpenForm, AccMask, "KeyTrader_Margin_RefreshData");
                        break;
                    #endregion
                    #region ACCOUNT_DATA_TYPE_REALTIME_POSITION 未有成交 未平倉委託
                    // Applies live position changes for one account. Rows with no quantity left
                    // are removed at once, and others are merged through AddPositionData with
                    // bRealTime true. Afterwards every row of AccMask whose symbol did not appear
                    // in this batch is unsubscribed and removed.
                    case TCTradeWrapperAPILib.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_REALTIME_POSITION:
                        I4Framework.Func.SystemLogger(LogStatus.Trace, this, "[TradeAPI_OnAccountUpdate] ....................ACCOUNT_DATA_TYPE_REALTIME_POSITION itemCount=" + itemCount + " AccMask=" + AccMask);
                        List<string> list_symbol = new List<string>();
                        try
                        {
                            for (int i = 0; i < itemCount; i++)
                            {
                                // With an empty AccMask every item is skipped. The clean-up below
                                // still runs but matches no row, since every row key it builds
                                // contains '-'.
                                if (AccMask == "")
                                {
                                    continue;
                                }

                                ADIPosition adiPosition = new ADIPosition();
                                if (TradeAPI.GetAccountData(dataType, i, AccMask, adiPosition) == 1)
                                {
                                    if (adiPosition.Symbol == "")
                                    {
                                        continue;
                                    }
                                    // Same filter as DoSubSymbol: only symbols whose text after
                                    // the first dot has '.' as its second character pass the check
                                    // below. Symbols such as 'TC.F2.X' are skipped in this branch.
                                    string Symbol_Len = adiPosition.Symbol.Substring(adiPosition.Symbol.IndexOf(".") + 1);
                                    //只取組合單
                                    if (Symbol_Len[1] != '.')
                                        continue;
                                    string SpreadType = adiPosition.GetItemData("SpreadType");
                                    I4Framework.Func.SystemLogger(LogStatus.Trace, this, new[] { string.Format("RealTime Account={0},Security={1},Month={2},Side={3},Quantity={4},SumBuyQty={5},SumSellQty={6},AvgPrice={7},Symbol={8},StrikePrice={9},Spreadtype={10}", adiPosition.Account, adiPosition.Security, adiPosition.Month,
                                            adiPosition.Side, adiPosition.Quantity, adiPosition.SumLongQty, adiPosition.SumShortQty,
                                            adiPosition.AvgPrice, adiPosition.Symbol, adiPosition.StrikePrice, SpreadType)
                                    });

                                    string Symbol = adiPosition.Symbol;

                                    //持倉數量為0 則刪除
                                    if (adiPosition.Quantity <= 0 && adiPosition.SumLongQty <= 0 && adiPosition.SumShortQty <= 0)
                                    {
                                        // A row counts as closed only when Quantity, SumLongQty
                                        // and SumShortQty are all zero or below. The blocking
                                        // Invoke removes the row before later items of this batch
                                        // are merged. Unsubscribing is skipped for symbols this
                                        // batch already listed as still open.
                                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                                        {
                                            foreach (PositionData pm in positionDataList.ToList())
                                            {
                                                if (pm.BrokerID + "-" + pm.Account == AccMask)
                                                {
                                                    if (pm.Symbol == adiPosition.Symbol)
                                                    {
                                                        pm.Qty = 0;
                                                        pm.SumBuyQty = 0;
                                                        pm.SumSellQty = 0;
                                                        if (!list_symbol.Contains(pm.Symbol))
                                                        {
                                                            m_subSymbolList.Remove(pm.Symbol);
                                                            DoUnSubSymbol(pm.Symbol);
                                                            if (pm.Future != null && pm.Future != "" && !(list_symbol.Contains(pm.Future)))
                                                            {
                                                                DoUnSubSymbol(pm.Future);
                                                            }
                                                        }


                                                        // The row leaves dict_positionData, the spread list
                                                        // and the bound list. break stops after the first
                                                        // matching row.
                                                        dict_positionData.Remove(pm.BrokerID + "-" + pm.Account + pm.Symbol);
                                                        var findpm = mutilpositionDataList.FirstOrDefault(x => (x.BrokerID == pm.BrokerID && x.Account == pm.Account && x.Symbol == pm.Symbol));
                                                        if (findpm != null)
                                                            mutilpositionDataList.Remove(findpm);

                                                        positionDataList.Remove(pm);
                                                        break;
                                                    }
                                                }
                                            }
                                        });
                                    }
                                    else
                                    {
                                        // Symbols still open in this batch. The clean-up at the
                                        // end removes this account's rows whose symbol is missing
                                        // from this list.
                                        list_symbol.Add(Symbol);

                                        long Commission = 0;
                                        Int64.TryParse(adiPosition.GetItemData("Commission"), out Commission);
                                        long SettlementPrice = 0;
                                        Int64.TryParse(adiPosition.GetItemData("SettlementPrice"), out SettlementPrice);


                                        TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(Symbol);
                                        decimal TickSize = -1;
                                        string TickSizeStr = "";
                                        // TickSize is reused to hold the number of decimals in the
                                        // tick. '0.25' gives 4 - 1 - 1 = 2, and '5' gives 1 - 1 =
                                        // 0. A tick that does not parse leaves 0, because TryParse
                                        // sets its out value to 0.
                                        if (decimal.TryParse(info.TickSize, out TickSize))
                                        {
                                            TickSizeStr = TickSize.ToString();
                                            if (TickSizeStr.Contains("."))
                                            {
                                                TickSize = TickSizeStr.Length - TickSizeStr.IndexOf('.') - 1;
                                            }
                                            else
                                                TickSize = TickSizeStr.Length - 1;
                                        }
                                        double Change = 0;


                                        string account = adiPosition.Account;
                                        string product = TCoreAPI.Util.GetProductShowName(adiPosition.Symbol);
                                        string side = adiPosition.Side.ToString();
                                        int qty = adiPosition.Quantity;
                                        // The net today and yesterday quantities are long minus
                                        // short, with absent sides counted as 0.
                                        int tqty = (adiPosition.TodayLongQty == INT_NO_VALUE ? 0 : adiPosition.TodayLongQty) - (adiPosition.TodayShortQty == INT_NO_VALUE ? 0 : adiPosition.TodayShortQty);
                                        int yqty = (adiPosition.YdLongQty == INT_NO_VALUE ? 0 : adiPosition.YdLongQty) - (adiPosition.YdShortQty == INT_NO_VALUE ? 0 : adiPosition.YdShortQty);
                                        int sumbuyqty = adiPosition.SumLongQty;// SumBuyQty;
                                        int sumsellqty = adiPosition.SumShortQty; //SumSellQty;
                                        int openprice = 0;
                                        long Avg = adiPosition.AvgPrice;
                                        // Average prices are shown with one more decimal than the
                                        // tick has, so a 0.25 tick shows three decimals.
                                        // long.MinValue shows empty.
                                        string BuyAvg = (adiPosition.LongAvgPrice == long.MinValue) ? "" : TickSize == -1 ? TCoreAPI.Util.ConvertToDisplay2(Symbol, adiPosition.LongAvgPrice, true, 0) : TCoreAPI.Util.ConvertToDisplay2(Symbol, adiPosition.LongAvgPrice, true, (int)TickSize + 1);
                                        string SellAvg = (adiPosition.ShortAvgPrice == long.MinValue) ? "" : TickSize == -1 ? TCoreAPI.Util.ConvertToDisplay2(Symbol, adiPosition.ShortAvgPrice, true, 0) : TCoreAPI.Util.ConvertToDisplay2(Symbol, adiPosition.ShortAvgPrice, true, (int)TickSize + 1);
                                        double pl = (adiPosition.UnrealizedPL == long.MinValue) ? double.MinValue : adiPosition.UnrealizedPL / 10000000000;
                                        double daypl = Change;
                                        string BrokerID = adiPosition.BrokerID;
                                        string SymbolA = adiPosition.SymbolA;
                                        string SymbolB = adiPosition.SymbolB;
                                        string Currency = adiPosition.CurrencyToSystem;
                                        string AccountName = adiPosition.AccountName;
                                        string UsedMargin = (adiPosition.UsedMargin == long.MinValue) ? "" : (adiPosition.UsedMargin / 10000000000).ToString("N");
                                        string Cost = (Commission == long.MinValue) ? "" : ((decimal)Commission / 10000000000).ToString("N");
                                        string StrikePrice = (adiPosition.StrikePrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(Symbol, adiPosition.StrikePrice);
                                        string CallPut = adiPosition.CallPut;
                                        string SettlementPriceStr = (adiPosition.SettlementPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(Symbol, adiPosition.SettlementPrice);
                                        string PrevSettlementPrice = (adiPosition.PrevSettlementPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(Symbol, adiPosition.PrevSettlementPrice);
                                        string MarketValue = "";
                                        string PriceMark = "";

                                        string PriceDir = "";
                                        int ColorPriceDir = 0;

                                        var pdata = new PositionData(account, product, side, qty, tqty, yqty, sumbuyqty, sumsellqty, openprice, Avg,
                                            BuyAvg, SellAvg, pl, daypl, BrokerID, Symbol, SymbolA, SymbolB, Currency, AccountName, UsedMargin, Cost, StrikePrice, CallPut, SettlementPriceStr, PrevSettlementPrice,
                                            MarketValue, PriceMark, PriceDir, ColorPriceDir, adiPosition.LongAvailable, adiPosition.ShortAvailable,
                                            true);
                                        // Currency is replaced by the instrument's own currency.
                                        // The exchange-rate lookups in the margin branch,
                                        // CalculatePL and CountTotalPL read this value.
                                        pdata.Currency = TCoreAPI.Util.GetInstrumentInfo(adiPosition.Symbol).Currency;
                                        pdata.Digit_len = (int)TickSize;

                                        pdata.dataobj = pdata;

                                        // Merges into an existing row or adds a new one. For a new
                                        // row, a non-empty SpreadType decides whether a spread
                                        // copy is also created.
                                        AddPositionData(pdata, true, SpreadType);

                                        // Quotes are subscribed only for rows of the selected
                                        // account. AccountChanged subscribes another account's
                                        // symbols when that account is chosen.
                                        if (AccMask == strSelectedAccount)
                                        {
                                            if (!m_subSymbolList.Contains(pdata.Symbol))
                                            {
                                                m_subSymbolList.Add(pdata.Symbol);
                                                DoSubSymbol(pdata.Symbol);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                        // Queued on the UI thread after the batch. Each row of AccMask that is not
                        // in list_symbol is unsubscribed, together with its Future when no open
                        // symbol matches it, and then removed.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                        {
                            try
                            {
                                List<PositionData> removeList = new List<PositionData>();
                                //先解除主機及商品訂閱
                                foreach (var mPosition in positionDataList.ToArray())
                                {
                                    if (mPosition.BrokerID + "-" + mPosition.Account == AccMask
                                        && !list_symbol.Contains(mPosition.Symbol))
                                    {
                                        removeList.Add(mPosition);

                                        m_subSymbolList.Remove(mPosition.Symbol);
                                        DoUnSubSymbol(mPosition.Symbol);
                                        if (mPosition.Future != null && mPosition.Future != "" && !(list_symbol.Contains(mPosition.Future)))
                                        {
                                            DoUnSubSymbol(mPosition.Future);
                                        }
                                    }
                                }

                                for (int i = 0; i < removeList.Count; i++)
                                {
                                    // Only symbols passing the second-character '.' test leave
                                    // dict_positionData here. Rows whose symbol fails that test
                                    // leave only the bound list.
                                    if (removeList[i].Symbol.Substring(removeList[i].Symbol.IndexOf(".") + 1)[1] == '.')
                                        dict_positionData.Remove(removeList[i].BrokerID + "-" + removeList[i].Account + removeList[i].Symbol);
                                    positionDataList.Remove(removeList[i]);
                                }
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        });
                        // Listeners are told to refresh and P/L is recalculated right away. This
                        // can happen before the queued clean-up above has run.
                        I4Framework.Func.SendMessage(this, MessageType.OpenForm, AccMask, "KeyTrader_Position_RefreshData");
                        ReCalcPL(AccMask);
                        break;
                    #endregion
                    #region ACCOUNT_DATA_TYPE_POSITION 委託成交記錄
                    // Handles a full position query for one account. All reading and merging runs
                    // later, in a ContextIdle BeginInvoke on the UI thread. After that, rows and
                    // spread rows of AccMask that are absent from the result are removed.
                    case TCTradeWrapperAPILib.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_POSITION:
                        {
                            I4Framework.Func.SystemLogger(LogStatus.Trace, this, "[TradeAPI_OnAccountUpdate] ....................ACCOUNT_DATA_TYPE_POSITION itemCount=" + itemCount + " AccMask=" + AccMask);
                            if (AccMask == "")
                            {
                                // An empty AccMask returns from the whole handler, not just from
                                // this case.
                                return;
                            }
                            // An itemCount of -100 carries no rows. The no-data indicator shows
                            // only when there are no position rows at all, and existing rows are
                            // kept.
                            if (itemCount == -100)
                            {
                                if (positionDataList.Count == 0)
                                {
                                    //no data
                                    pSearch.Show = System.Windows.Visibility.Visible;
                                }
                                return;
                            }
                            // Any other count hides the no-data indicator before the queued read
                            // starts.
                            pSearch.Show = System.Windows.Visibility.Collapsed;
                            // plist keeps the raw positions read, and is used below to drop spread
                            // rows whose symbol no longer appears.
                            List<ADIPosition> plist = new List<ADIPosition>();
                            //等待UI綁定完損益資料後，看持倉有沒有改變，在來減少商品訂閱及刪除資料
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                            {
                                // A fresh list collects the symbols present in this query. Rows of
                                // AccMask missing from it are removed after the loop.
                                list_symbol = new List<string>();
                                try
                                {
                                    int i = 0;
                                    for (i = 0; i < itemCount; i++)
                                    {
                                        ADIPosition adiPosition = new ADIPosition();
                                        if (TradeAPI.GetAccountData(dataType, i, AccMask, adiPosition) == 1)
                                        {
                                            if (adiPosition.Symbol == "")
                                            {
                                                continue;
                                            }

                                            plist.Add(adiPosition);
                                            I4Framework.Func.SystemLogger(LogStatus.Trace, this, new[] { string.Format("Query Account={0},Security={1},Side={2},Quantity={3},AvgPrice={4},Symbol={5}", adiPosition.Account, adiPosition.Security, adiPosition.Side,
                                            adiPosition.Quantity, adiPosition.AvgPrice, adiPosition.Symbol)
                                            });

                                            string Symbol = adiPosition.Symbol;

                                            list_symbol.Add(Symbol);

                                            long Commission = 0;
                                            Int64.TryParse(adiPosition.GetItemData("Commission"), out Commission);
                                            long SettlementPrice = 0;
                                            Int64.TryParse(adiPosition.GetItemData("SettlementPrice"), out SettlementPrice);


                                            string checkcontract = Symbol;
                                            // Tick size for symbols containing '.O2.' or '.FO.'
                                            // comes from SymbolA instead of the symbol itself.
                                            if (checkcontract.Contains(".O2.") || checkcontract.Contains(".FO.") || checkcontract.Contains(".FO."))
                                            {
                                                checkcontract = adiPosition.SymbolA;
                                            }
                                            TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(checkcontract);
                                            decimal TickSize = -1;
                                            string TickSizeStr = "";
                                            if (decimal.TryParse(info.TickSize, out TickSize))
                                            {
                                                TickSizeStr = TickSize.ToString();
                                                if (TickSizeStr.Contains("."))
                                                {
                                                    TickSize = TickSizeStr.Length - TickSizeStr.IndexOf('.') - 1;
                                                }
                                                else
                                                    TickSize = TickSizeStr.Length - 1;
                                            }
                                            double Change = 0;

                                            string account = adiPosition.Account;
                                            string product = TCoreAPI.Util.GetProductShowName(adiPosition.Symbol);
                                            string side = adiPosition.Side.ToString();
                                            int qty = adiPosition.Quantity;
                                            int tqty = (adiPosition.TodayLongQty == INT_NO_VALUE ? 0 : adiPosition.TodayLongQty) - (adiPosition.TodayShortQty == INT_NO_VALUE ? 0 : adiPosition.TodayShortQty);
                                            int yqty = (adiPosition.YdLongQty == INT_NO_VALUE ? 0 : adiPosition.YdLongQty) - (adiPosition.YdShortQty == INT_NO_VALUE ? 0 : adiPosition.YdShortQty);
                                            int sumbuyqty = adiPosition.SumLongQty;// SumBuyQty;
                                            int sumsellqty = adiPosition.SumShortQty; //SumSellQty;
                                            int openprice = 0;
                                            long Avg = adiPosition.AvgPrice;
                                            string BuyAvg = (adiPosition.LongAvgPrice == long.MinValue) ? "" : TickSize == -1 ? TCoreAPI.Util.ConvertToDisplay2(adiPosition.Symbol, adiPosition.LongAvgPrice, true, 0) : TCoreAPI.Util.ConvertToDisplay2(adiPosition.Symbol, adiPosition.LongAvgPrice, true, (int)TickSize + 1);
                                            string SellAvg = (adiPosition.ShortAvgPrice == long.MinValue) ? "" : TickSize == -1 ? TCoreAPI.Util.ConvertToDisplay2(adiPosition.Symbol, adiPosition.ShortAvgPrice, true, 0) : TCoreAPI.Util.ConvertToDisplay2(adiPosition.Symbol, adiPosition.ShortAvgPrice, true, (int)TickSize + 1);
                                            // UnrealizedPL is divided as a double. long.MinValue
                                            // becomes double.MinValue.
                                            double pl = (adiPosition.UnrealizedPL == long.MinValue) ? double.MinValue : ((double)adiPosition.UnrealizedPL) / 10000000000;
                                            double daypl = Change;
                                            string BrokerID = adiPosition.BrokerID;
                                            string SymbolA = adiPosition.SymbolA;
                                            string SymbolB = adiPosition.SymbolB;
                                            string Currency = adiPosition.CurrencyToSystem;
                                            string AccountName = adiPosition.AccountName;
                                            string UsedMargin = (adiPosition.UsedMargin == long.MinValue) ? "" : ((decimal)adiPosition.UsedMargin / 10000000000).ToString("N");
                                            string Cost = (adiPosition.Commission == long.MinValue) ? "" : ((decimal)adiPosition.Commission / 10000000000).ToString("N");
                                            string StrikePrice = (adiPosition.StrikePrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(adiPosition.Symbol, adiPosition.StrikePrice);
                                            string CallPut = adiPosition.CallPut;
                                            string SettlementPriceStr = (adiPosition.SettlementPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(adiPosition.Symbol, adiPosition.SettlementPrice);
                                            string PrevSettlementPrice = (adiPosition.PrevSettlementPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(adiPosition.Symbol, adiPosition.PrevSettlementPrice);
                                            string MarketValue = "";
                                            string PriceMark = "";

                                            string PriceDir = "";
                                            int ColorPriceDir = 0;

                                            var pdata = new PositionData(account, product, side, qty, tqty, yqty, sumbuyqty, sumsellqty, openprice, Avg,
                                                BuyAvg, SellAvg, pl, daypl,
                                                BrokerID, Symbol, SymbolA, SymbolB, Currency, AccountName, UsedMargin, Cost, StrikePrice, CallPut, SettlementPriceStr, PrevSettlementPrice,
                                                MarketValue, PriceMark, PriceDir, ColorPriceDir, adiPosition.LongAvailable, adiPosition.ShortAvailable, false);
                                            pdata.Currency = TCoreAPI.Util.GetInstrumentInfo(adiPosition.Symbol).Currency;
                                            pdata.Digit_len = (int)TickSize;

                                            pdata.dataobj = pdata;

                                            // With bRealTime false, AddPositionData copies strike,
                                            // margin, colours, cost, fee, side and P/L into an
                                            // existing row rather than quantities.
                                            string Spreadtype = adiPosition.GetItemData("SpreadType");
                                            AddPositionData(pdata, false, Spreadtype);
                                            // A row without SpreadType whose symbol contains
                                            // 'TC.F2', 'TC.O2' or 'TC.FO' has its spread copy
                                            // refreshed with side, quantities, margin and average
                                            // price.
                                            if (Spreadtype == "")
                                            {
                                                if (adiPosition.Symbol.Contains("TC.F2") || adiPosition.Symbol.Contains("TC.O2") || adiPosition.Symbol.Contains("TC.FO"))
                                                {
                                                    var pdata1 = mutilpositionDataList.FirstOrDefault(x => (x.Symbol == pdata.Symbol && x.Account == pdata.Account && x.BrokerID == pdata.BrokerID));
                                                    if (pdata1 != null)
                                                    {
                                                        pdata1.Side = pdata.Side;
                                                        pdata1.Qty = pdata.Qty;
                                                        pdata1.TQty = pdata.TQty;
                                                        pdata1.YQty = pdata.YQty;
                                                        pdata1.UsedMargin = pdata.UsedMargin;
                                                        pdata1.AvgPrice = pdata.AvgPrice;
                                                    }
                                                }
                                            }

                                            if (AccMask == strSelectedAccount)
                                            {
                                                if (!m_subSymbolList.Contains(pdata.Symbol))
                                                {
                                                    m_subSymbolList.Add(pdata.Symbol);
                                                    DoSubSymbol(pdata.Symbol);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                                List<PositionData> removeList = new List<PositionData>();
                                //先解除主機及商品訂閱
                                foreach (var mPosition in positionDataList.ToArray())
                                {
                                    if (mPosition.BrokerID + "-" + mPosition.Account == AccMask
                                        && !list_symbol.Contains(mPosition.Symbol))
                                    {
                                        removeList.Add(mPosition);

                                        m_subSymbolList.Remove(mPosition.Symbol);
                                        DoUnSubSymbol(mPosition.Symbol);
                                        if (mPosition.Future != null && mPosition.Future != "" && !(list_symbol.Contains(mPosition.Future)))
                                        {
                                            DoUnSubSymbol(mPosition.Future);
                                        }
                                    }
                                }
                                //多腳刪除
                                var mpdlist = mutilpositionDataList.Where(x => x.BrokerID + "-" + x.Account == AccMask).Where(x => !plist.Any(y => y.Symbol == x.Symbol));
                                // Spread rows of this account whose symbol is not among the
                                // queried positions are also queued for removal.
                                if (mpdlist.Count() > 0)
                                {
                                    foreach (var mpd in mpdlist)
                                    {
                                        removeList.Add(mpd);
                                    }
                                }

                                try
                                {
                                    // Each removed row leaves the dictionary, the bound list and
                                    // any spread copy with the same BrokerID, Account and Symbol.
                                    for (int i = 0; i < removeList.Count; i++)
                                    {
                                        dict_positionData.Remove(removeList[i].BrokerID + "-" + removeList[i].Account + removeList[i].Symbol);
                                        positionDataList.Remove(removeList[i]);
                                        var findpm = mutilpositionDataList.FirstOrDefault(x => (x.BrokerID == removeList[i].BrokerID && x.Account == removeList[i].Account && x.Symbol == removeList[i].Symbol));
                                        if (findpm != null)
                                            mutilpositionDataList.Remove(findpm);
                                    }
                                    removeList.Clear();
                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                                // Runs inside the queued work, so listeners and ReCalcPL see the
                                // lists after the clean-up.
                                I4Framework.Func.SendMessage(this, MessageType.OpenForm, AccMask, "KeyTrader_Position_RefreshData");
                                ReCalcPL(AccMask);
                            });
                        }
                        break;
                    #endregion 
                    #region ACCOUNT_DATA_TYPE_REALTIME_POSITION_VIRTUAL 虛擬倉位
                    // These data types are accepted and ignored.
                    case TCTradeWrapperAPILib.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_REALTIME_POSITION_VIRTUAL:
                    case TCTradeWrapperAPILib.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_POSITION_VIRTUAL:
                    #endregion
                    #region ACCOUNT_DATA_TYPE_REALTIME_POSITION_DETAIL 隔日沖
                    case TCTradeWrapperAPILib.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_REALTIME_POSITION_DETAIL:
                    #endregion
                    #region ACCOUNT_DATA_TYPE_CASH_DIVIDEND 現金股利
                    case TCTradeWrapperAPILib.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_CASH_DIVIDEND:
                    #endregion
                    #region ACCOUNT_DATA_TYPE_AVAILABLE 委託可下單量
                    case TCTradeWrapperAPILib.ACCOUNT_DATA_TYPE.ACCOUNT_DATA_TYPE_AVAILABLE:
                        break;
                        #endregion

                }


            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
        #region ADI CalcPL
        /// <summary>
        /// Recomputes P/L for every row whose BrokerID-Account equals broker_account. CalculatePL
        /// also refreshes that account's margin row each time.
        /// </summary>
        private void ReCalcPL(string broker_account)
        {
            try
            {
                foreach (PositionData data in positionDataList)
                {
                    if (data.BrokerID + "-" + data.Account == broker_account)
                    {
                        CalculatePL(data);
                    }
                    SendTotalPLToMargin(broker_account);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
        #region 商品
        #region AddPositionData
        /// <summary>
        /// Merges one position into the shared store keyed BrokerID + '-' + Account + Symbol. A
        /// known key updates the existing row in place. An unknown key is stored at once and added
        /// to the bound list through a blocking Invoke, with a spread copy when Spreadtype is set.
        /// </summary>
        private void AddPositionData(PositionData pdata, bool bRealTime, string Spreadtype)
        {
            try
            {
                // A key that is already present keeps its original object, so bindings to that row
                // stay valid and only its fields change.
                if (dict_positionData.ContainsKey(pdata.BrokerID + "-" + pdata.Account + pdata.Symbol))
                {
                    PositionData data = dict_positionData[pdata.BrokerID + "-" + pdata.Account + pdata.Symbol];
                    if (data != null)
                    {
                        data.AvgPrice = pdata.AvgPrice;
                        data.BuyAvgPrice = pdata.BuyAvgPrice;
                        data.SellAvgPrice = pdata.SellAvgPrice;
                        data.Available = pdata.Available;
                        // IsShow is set on every merged row; CountTotalPL only sums rows where it
                        // is set.
                        data.IsShow = true;

                        // Real-time updates copy quantities, averages, long and short availability
                        // and open price. Query results instead copy strike, call/put, margin,
                        // colours, cost, fee, side, day P/L and P/L.
                        if (bRealTime)
                        {
                            data.YQty = pdata.YQty;
                            data.Side = pdata.Side;
                            data.Qty = pdata.Qty;
                            data.SumBuyQty = pdata.SumBuyQty;
                            data.SumSellQty = pdata.SumSellQty;
                            data.TQty = pdata.TQty;

                            data.BuyAvgPrice = pdata.BuyAvgPrice;
                            data.SellAvgPrice = pdata.SellAvgPrice;
                            data.AvgPrice = pdata.AvgPrice;

                            data.LongAvailable = pdata.LongAvailable;
                            data.ShortAvailable = pdata.ShortAvailable;
                            data.OpenPrice = pdata.OpenPrice;
                        }
                        else
                        {
                            data.StrikePrice = pdata.StrikePrice;
                            data.CallPut = pdata.CallPut;
                            data.UsedMargin = pdata.UsedMargin;
                            data.ColorSide = pdata.ColorSide;
                            data.ColorQty = pdata.ColorQty;
                            data.ColorAvgPrice = pdata.ColorAvgPrice;

                            data.Cost = pdata.Cost;
                            data.Fee = pdata.Fee;

                            data.Side = pdata.Side;
                            data.DayPL = pdata.DayPL;

                            data.PL = pdata.PL;
                        }

                        // For symbols containing 'TC.F2', 'TC.O2' or 'TC.FO', the matching spread
                        // row also gets availability. From query results it additionally takes
                        // side, quantities, margin and the three averages.
                        if (pdata.Symbol.Contains("TC.F2") || pdata.Symbol.Contains("TC.O2") || pdata.Symbol.Contains("TC.FO"))
                        {
                            var pdata1 = mutilpositionDataList.FirstOrDefault(x => x.Symbol == pdata.Symbol && x.Account == pdata.Account && x.BrokerID == pdata.BrokerID);

                            I4Framework.Func.SystemLogger(LogStatus.Trace, this, "[Change] symbol= " + pdata.Symbol + " QTy= " + pdata.Qty + " AvgPrice= " + pdata.AvgPrice + " SellPrice=" + pdata.SellAvgPrice + " BuyPrice=" + pdata.BuyAvgPrice);

                            if (pdata1 != null)
                            {
                                pdata1.Available = pdata.Available;
                                pdata1.IsShow = true;
                                I4Framework.Func.SystemLogger(LogStatus.Trace, this, "[Change] symbol= " + pdata1.Symbol + " QTy= " + pdata1.Qty + " AvgPrice= " + pdata1.AvgPrice + " SellPrice=" + pdata1.SellAvgPrice + " BuyPrice=" + pdata1.BuyAvgPrice);
                                if (!bRealTime)
                                {
                                    pdata1.Side = pdata.Side;
                                    pdata1.Qty = pdata.Qty;
                                    pdata1.SumSellQty = pdata.SumSellQty;
                                    pdata1.SumBuyQty = pdata.SumBuyQty;
                                    pdata1.UsedMargin = pdata.UsedMargin;
                                    pdata1.AvgPrice = pdata.AvgPrice;
                                    pdata1.BuyAvgPrice = pdata.BuyAvgPrice;
                                    pdata1.SellAvgPrice = pdata.SellAvgPrice;
                                    I4Framework.Func.SystemLogger(LogStatus.Trace, this, "symbol=" + pdata1.Symbol + "AvgPrice= " + pdata.AvgPrice);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The dictionary entry is written on the calling thread before the Invoke. A
                    // second update for the same key therefore finds it and updates it in place.
                    dict_positionData[pdata.BrokerID + "-" + pdata.Account + pdata.Symbol] = pdata;
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                    {
                        try
                        {
                            positionDataList.Add(pdata);
                            if (Spreadtype != "")
                            {
                                // A spread copy is made only when the second character after the
                                // first dot is not '.', for example 'TC.F2.X'.
                                if (pdata.Symbol.Substring(pdata.Symbol.IndexOf(".") + 1)[1] != '.')
                                {
                                    PositionData pdata2 = pdata.Clone();
                                    I4Framework.Func.SystemLogger(LogStatus.Trace, this, "[Add] symbol= " + pdata2.Symbol + " QTy= " + pdata2.Qty + " AvgPrice= " + pdata2.AvgPrice + " SellPrice=" + pdata2.SellAvgPrice + " BuyPrice=" + pdata2.BuyAvgPrice);
                                    string ProductType = "";
                                    // The label comes from resource 'TCoreAPI.SpreadType.k' +
                                    // Spreadtype + '.' + the third dot-separated part, falling
                                    // back to the key without that part. For symbol 'TC.F2.X' and
                                    // Spreadtype '3' that is 'TCoreAPI.SpreadType.k3.X', then
                                    // 'TCoreAPI.SpreadType.k3'.
                                    string[] sp_tmp = pdata.Symbol.Split(Convert.ToChar("."));
                                    if (sp_tmp.Length >= 3)
                                    {
                                        string tmpProductTyp = sp_tmp[2];
                                        ProductType = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + Spreadtype + "." + tmpProductTyp, "").ToString();
                                    }
                                    if (ProductType == "")
                                        ProductType = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + Spreadtype, "").ToString();
                                    if (ProductType != "")
                                    {
                                        pdata2.Product = ProductType;
                                        string product1 = TCoreAPI.Util.GetProductShowName(pdata.SymbolA);
                                        string product2 = TCoreAPI.Util.GetProductShowName(pdata.SymbolB);
                                        // With a label, the copy shows 'label productA & productB'
                                        // built from SymbolA and SymbolB. Without one, it keeps
                                        // the cloned product name.
                                        pdata2.Product = pdata2.Product + " " + product1 + " & " + product2;
                                    }
                                    mutilpositionDataList.Add(pdata2);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    });
                }
                // Without a PointValue, pdata (the stored row when its key was new) shows the 'No
                // multiplier' text as its PL. Quote updates then set MarketValue to '-', so
                // CalculatePL returns early and the text stays.
                if (TCoreAPI.Util.GetInstrumentInfo(pdata.Symbol).PointValue == "")
                {
                    pdata.PL = I4Framework.Func.GetResource("PositionReport.k00", "No multiplier").ToString();// "無乘數";
                    pdata.ColorPL = (int)TCoreAPI.Define.PriceColorType.ColorNone;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
        #endregion
        #region 委託
        #region ADI OnExecutionReport
        /// <summary>
        /// Reads one report using the part of recReportID before the first '-', so '123-4' gives
        /// '123'. The report is stored in reportMap under the full received ID.
        /// </summary>
        private void TradeAPI_OnExecutionReport(string recReportID)
        {
            string ReportID = recReportID.Split('-')[0];
            try
            {
                TCTradeWrapperAPILib.RPTExecutionReport report = new TCTradeWrapperAPILib.RPTExecutionReport();
                // A return of 1 means data was read. -1 removes the reportMap entry keyed by the
                // short ID, and any other value changes nothing.
                int ret = TradeAPI.GetReportData((int)TCTradeWrapperAPILib.REPORT_DATA_TYPE.REPORT_DATA_TYPE_REPORT, ReportID, report);
                if (ret == 1)
                {
                    reportMap[recReportID] = report;

                    I4Framework.Func.SystemLogger(LogStatus.Trace, this, new[] { "[TradeAPI_OnExecutionReport] ReportID = " + report.ReportID + " ExecType = " + report.ExecType + " Symbol = " + report.Symbol });
                    try
                    {
                        // Reports with a negative ExecType stay in reportMap but get no row.
                        if (report.ExecType >= 0)
                        {
                            AddReportData(report, System.Windows.Threading.DispatcherPriority.Normal);
                        }
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
                else if (ret == -1)
                {
                    //deleteReport

                    if (reportMap.ContainsKey(ReportID))
                    {
                        reportMap.Remove(ReportID);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
        #region ADI ReportReset
        /// <summary>
        /// Rebuilds all reports. The bound list and ReportIDList are cleared on the UI thread, then
        /// reportMap is refilled from REPORT_DATA_TYPE_ALL. Every report with ExecType 0 or more is
        /// then replayed through AddReportData with IsNew true.
        /// </summary>
        private void TradeAPI_OnReportReset()
        {
            try
            {
                if (TradeAPI == null)
                    return;
                //當reset時clean掉所有reports
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (ThreadStart)delegate ()
                {
                    try
                    {
                        reportDataList.Clear();
                        ReportIDList.Clear();
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }).Wait();

                // reportMap is cleared on this thread after the UI lists, so it only holds reports
                // returned by this reset.
                reportMap.Clear();

                TCTradeWrapperAPILib.RPTReports reports = new TCTradeWrapperAPILib.RPTReports();
                TradeAPI.GetReportData((int)TCTradeWrapperAPILib.REPORT_DATA_TYPE.REPORT_DATA_TYPE_ALL, "", reports);
                I4Framework.Func.SystemLogger(LogStatus.Trace, this, "[TradeAPI_OnReportReset] reports.Count = " + reports.Count);
                for (int i = 0; i < (reports.Count); i++)
                {
                    var ptr = reports.GetReportID(i);
                    string ReportID = ptr.Split('-')[0];
                    TCTradeWrapperAPILib.RPTExecutionReport report = new TCTradeWrapperAPILib.RPTExecutionReport();
                    // Unlike OnExecutionReport, the full ID from the list is used both to fetch
                    // the report and as its reportMap key.
                    int ret = TradeAPI.GetReportData((int)TCTradeWrapperAPILib.REPORT_DATA_TYPE.REPORT_DATA_TYPE_REPORT, ptr, report);
                    if (ret == 1)
                    {
                        reportMap[ptr] = report;
                    }
                    else if (ret == -1)
                    {
                        //deleteReport

                        if (reportMap.ContainsKey(ptr))
                        {
                            reportMap.Remove(ptr);
                        }
                    }
                }
                // ToList copies the values before the replay. AddReportData queues its UI work, so
                // the rows appear once the dispatcher runs it.
                foreach (TCTradeWrapperAPILib.RPTExecutionReport report in reportMap.Values.ToList())
                {
                    if (report.ExecType >= 0)
                    {
                        AddReportData(report, System.Windows.Threading.DispatcherPriority.Normal, true);
                    }
                }
                I4Framework.Func.SystemLogger(LogStatus.Trace, this, "TradeAPI_OnReportReset [End]");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
        #region 委託
        #region AddReportData
        /// <summary>
        /// Turns a report into a ReportData row on the calling thread and queues the list update on
        /// the UI thread. IsNew adds the row, with NOTE reports going only to ReportIDList.
        /// Otherwise a known ReportID has its row updated, with a NOTE changing only Note, and an
        /// unknown non-NOTE ReportID gets a new row. A NOTE for an unknown ReportID is dropped.
        /// </summary>
        private void AddReportData(TCTradeWrapperAPILib.RPTExecutionReport report, System.Windows.Threading.DispatcherPriority priority, bool IsNew = false)
        {
            if (report == null)
                return;
            try
            {
                string Date = report.TransactDate.ToString();
                string Time = "";
                try
                {
                    // A TransactDate of at least eight characters is split into four, two and two
                    // characters joined with '/'.
                    if (Date.Length >= 8)
                    {
                        //Date Time
                        Date = Date.Substring(0, 4) + "/" + Date.Substring(4, 2) + "/" + Date.Substring(6, 2);
                        // TransactTime is read as hhmmss, so 93015 gives 9, 30 and 15, formatted
                        // as '09:30:15'.
                        Time = string.Format("{0:00}:{1:00}:{2:00}",
                            ((report.TransactTime / 10000) % 100), ((report.TransactTime / 100) % 100), ((report.TransactTime) % 100));

                        // The date and time are taken as UTC and converted to the machine's local
                        // time before display.
                        DateTime dateTime = DateTime.SpecifyKind(DateTime.Parse(Date + " " + Time), DateTimeKind.Utc);
                        DateTime localTime = dateTime.ToLocalTime();
                        Date = (localTime).ToShortDateString();
                        Time = (localTime).TimeOfDay.ToString();
                    }
                    else
                    {
                        // A shorter date uses today's local date. Only Time is replaced by the
                        // converted value.
                        Date = DateTime.Now.ToString("yyyy/MM/dd");
                        Time = string.Format("{0:00}:{1:00}:{2:00}",
                            ((report.TransactTime / 10000) % 100), ((report.TransactTime / 100) % 100), ((report.TransactTime) % 100));
                        DateTime dateTime = DateTime.SpecifyKind(DateTime.Parse(Date + " " + Time), DateTimeKind.Utc);
                        DateTime localTime = dateTime.ToLocalTime();
                        Time = (localTime).TimeOfDay.ToString();
                    }
                }
                catch (Exception)
                {
                    // A parse failure blanks the time only; Date keeps whatever it held at that
                    // point.
                    Time = "";
                }
                string BS = "";

                // For market-if-touched and limit-if-touched orders BS carries TrailingAmount. For
                // other order types it stays empty.
                if (report.OrderType == (int)TCTradeWrapperAPILib.ORDER_TYPE.ORDER_TYPE_MARKET_IF_TOUCHED ||
    report.OrderType == (int)TCTradeWrapperAPILib.ORDER_TYPE.ORDER_TYPE_LIMIT_IF_TOUCHED)
                {
                    if (BS != "")
                    {
                        BS += ",";
                    }
                    BS += report.TrailingAmount.ToString();
                }
                double TouchPrice = 0;
                // TouchPrice is the last space-separated token of TouchCondition, so 'X >= 100.5'
                // gives 100.5. A non-numeric token throws, and the outer catch drops the whole
                // report.
                if (report.TouchCondition.IndexOf(" ") > -1)
                    TouchPrice = Convert.ToDouble(report.TouchCondition.Substring(report.TouchCondition.LastIndexOf(" ") + 1));
                string SpreadType = report.GetItemData("SpreadType");
                // Price shows empty for long.MinValue, and average price only once some quantity
                // is filled. Note uses the error-code text in brackets when there is one.
                // LeavesQty is 0 for rejected reports. Strike and call/put are filled only for
                // symbols containing 'TC.O.'. The account name is looked up by report.Account.
                ReportData reportData = new ReportData(
                    Date, Time, report.Account, report.BrokerID, report.ReportID,
                    GetProductName(report, SpreadType),
                    report.Side.ToString(),
                    report.PositionEffect.ToString(),
                    report.ExecType + ": " + TCoreAPI.Trade.GetExecTypeText(report.ExecType),
                    report.OrderQty,
                    report.CumQty,
                    TouchPrice.ToString(),
                    (report.Price == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.Price),
                    (report.CumQty > 0) ? TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.AvgPrice) : "",
                    report.ExecType.ToString(),
                    string.IsNullOrWhiteSpace(TCoreAPI.Util.GetErrorCodeString(report.ErrorCode.ToString())) ? report.ExecTypeText : "[" + TCoreAPI.Util.GetErrorCodeString(report.ErrorCode.ToString()) + "]",

                    report.UserKey1,
                    I4Framework.Func.GetResource("Order.TradeReport.orderType" + report.OrderType, report.OrderType.ToString()).ToString(),
                    TCoreAPI.Util.GetTimeInForceText(report.TimeInForce),
                    report.OrderID,
                    BS,
                    report.GetItemData("ItsOdSeq"),
                    report.ExecType,
                    (report.ExecType == (int)TCTradeWrapperAPILib.EXEC_TYPE.EXEC_TYPE_REJECTED) ? 0 : report.LeavesQty,
                    (report.Symbol.Contains("TC.O.")) ? ((report.StrikePrice <= 0) ? "" : TCoreAPI.Util.ConvertToDisplay(report.Symbol, report.StrikePrice)) : "",
                    report.Symbol.Contains("TC.O.") ? report.CallPut : "",
                    report.Symbol,
                    dict_accountName.ContainsKey(report.Account) ? dict_accountName[report.Account] : ""
                    );

                string ItsODSeq = report.GetItemData("ItsOdSeq");

                try
                {
                    // The row is built off the UI thread, and only the list and index changes
                    // happen inside this queued delegate.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                    {
                        try
                        {
                            // IsNew comes from TradeAPI_OnReportReset, which has just cleared both
                            // collections.
                            if (IsNew)
                            {
                                if (reportData.ExecType != (int)TCTradeWrapperAPILib.EXEC_TYPE.EXEC_TYPE_NOTE)
                                {
                                    reportDataList.Add(reportData);
                                }
                                // Dictionary.Add throws on a ReportID that is already present. The
                                // catch below logs it, after the row was already added to the
                                // list.
                                ReportIDList.Add(report.ReportID, reportData);
                            }
                            else if (ReportIDList.ContainsKey(report.ReportID))
                            {
                                ReportData data = ReportIDList[report.ReportID];

                                // A NOTE report changes only the Note of the existing row and
                                // keeps its status and quantities.
                                if (reportData.ExecType == (int)TCTradeWrapperAPILib.EXEC_TYPE.EXEC_TYPE_NOTE)
                                {
                                    ReportIDList[report.ReportID].Note = reportData.Note;
                                }
                                else
                                {
                                    //因為買未開買會有兩筆資料(買日盤、夜盤)，前一筆有成交就會卡在成交，所以不做狀態複製，只做置換
                                    data.Date = reportData.Date;
                                    data.Time = reportData.Time;
                                    data.ColorSide = reportData.ColorSide;
                                    data.C7 = reportData.C7;
                                    data.Status = reportData.Status;
                                    data.OrderQty = reportData.OrderQty;
                                    data.CumQty = reportData.CumQty;
                                    data.OrderPrice = reportData.OrderPrice;
                                    data.AvgPrice = reportData.AvgPrice;
                                    data.C13 = reportData.C13;
                                    data.StopPrice = reportData.StopPrice;
                                    data.Note = reportData.Note;
                                    data.C17 = reportData.C17;
                                    data.OrderType = reportData.OrderType;
                                    data.TimeInForce = reportData.TimeInForce;
                                    data.OrderID = reportData.OrderID;
                                    data.StrikePrice = reportData.StrikePrice;
                                    data.CallPut = reportData.CallPut;
                                    data.COND = reportData.COND;
                                    data.ItsOdSeq = reportData.ItsOdSeq;
                                    data.ExecType = reportData.ExecType;
                                    data.LeavesQty = reportData.LeavesQty;
                                    data.ColorExecType = reportData.ColorExecType;
                                    data.BtnEnable = reportData.BtnEnable;
                                    data._BuySell = reportData._BuySell;
                                }
                            }
                            else if (reportData.ExecType != (int)TCTradeWrapperAPILib.EXEC_TYPE.EXEC_TYPE_NOTE)
                            {
                                // A first report for an ID creates the row and its index entry
                                // together.
                                reportDataList.Add(reportData);
                                ReportIDList.Add(reportData.ReportID, reportData);
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    });
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

        /// <summary>
        /// Builds a report's product text with the same label rule as the spread copy in
        /// AddPositionData. With a SpreadType and a symbol whose second character after the first
        /// dot is not '.', a found resource gives 'label productA &amp; productB'. Otherwise the
        /// symbol's show name is returned.
        /// </summary>
        private string GetProductName(TCTradeWrapperAPILib.RPTExecutionReport report, string Spreadtype)
        {
            if (Spreadtype != "" && report.Symbol.Substring(report.Symbol.IndexOf(".") + 1)[1] != '.')
            {
                string ProductType = "";
                string[] sp_tmp = report.Symbol.Split(Convert.ToChar("."));
                    // sp_tmp[2] is the third dot-separated part. Shorter symbols go straight to
                    // the key without a product part.
                    if (sp_tmp.Length >= 3)
                    {
                        string tmpProductTyp = sp_tmp[2];
                        ProductType = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + Spreadtype + "." + tmpProductTyp, "").ToString();
                    }
                    if (ProductType == "")
                    {
                        ProductType = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + Spreadtype, "").ToString();
                    }
                if (ProductType != "")
                {
                    string product1 = TCoreAPI.Util.GetProductShowName(report.SymbolA);
                    string product2 = TCoreAPI.Util.GetProductShowName(report.SymbolB);
                    return ProductType + " " + product1 + " & " + product2;
                }
                return TCoreAPI.Util.GetProductShowName(report.Symbol);
            }
            else
                return TCoreAPI.Util.GetProductShowName(report.Symbol);


        }
        #endregion
        #endregion
        #endregion

        #region OnCommandMsg
        /// <summary>
        /// Only a quote connect-status message whose code is CONNECTION_CONNECTED goes on.
        /// ConnectQuote then runs on a new thread while QuoteAPI is set.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == (int)GarviRex.COMMAND_MSG_TYPE.COMMAND_MSG_TYPE_QUOTE_CONNECT_STATUS)
            {
                if (MsgCode != (int)CONNECT_STATUS.CONNECTION_CONNECTED)
                {
                    return;
                }

                if (QuoteAPI != null)
                {
                    new Thread(ConnectQuote).Start();
                }
            }

        }
        #endregion

        #region QuoteAPI_OnQuoteData
        /// <summary>
        /// Applies quote data to position rows. INITIAL data is unpacked by security type, then
        /// handled only for a symbol in m_subSymbolList. Every row with that symbol gets prices,
        /// market value, P/L and colours, and every row whose Future is that symbol gets the
        /// future's price and change. GREEK data goes to OnQuoteGreeks.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            if (DataType == (int)GarviRex.QUOTE_DATA_TYPE.QUOTE_DATA_TYPE_INITIAL)
            {

                string Security = "";
                string Month = "";
                string Symbol = "";

                long TradingPrice = long.MinValue;
                long ReferencePrice = long.MinValue;
                long SettlementPrice = long.MinValue;
                long YesterdaySettlementPrice = long.MinValue;
                long UpperLimitPrice = long.MinValue;
                long LowerLimitPrice = long.MinValue;
                long Bid = long.MinValue;
                long Ask = long.MinValue;
                long Change = long.MinValue;
                int BidVolume = 0;
                int AskVolume = 0;

                long OpeningPrice = long.MinValue;

                string CallPut = "";
                string StrikePriceStr = "";
                string Future = "";
                switch ((GarviRex.SecurityType)SecurityType)
                {
                    case GarviRex.SecurityType.SECURITY_TYPE_STOCK:
                        {
                            GarviRex.QuoteDataStock quoteData = (GarviRex.QuoteDataStock)QuoteData;
                            if (quoteData == null)
                                return;
                            string Exchange = quoteData.Exchange;
                            Security = quoteData.Security;
                            Symbol = quoteData.Symbol;

                            TradingPrice = quoteData.TradingPrice;
                            // Stocks and options fall back to ReferencePrice and then YClosedPrice
                            // when the trade price is zero or below. Futures fall back only when
                            // it equals long.MinValue.
                            if (TradingPrice <= 0) TradingPrice = quoteData.ReferencePrice;
                            if (TradingPrice <= 0) TradingPrice = quoteData.YClosedPrice;
                            ReferencePrice = quoteData.ReferencePrice;
                            if (ReferencePrice == long.MinValue) ReferencePrice = quoteData.YClosedPrice;
                            UpperLimitPrice = quoteData.UpperLimitPrice;
                            LowerLimitPrice = quoteData.LowerLimitPrice;
                            Bid = quoteData.Bid;
                            Ask = quoteData.Ask;
                            Change = quoteData.Change;
                            BidVolume = quoteData.BidVolume;
                            AskVolume = quoteData.AskVolume;

                            OpeningPrice = quoteData.OpeningPrice;
                        }
                        break;
                    case GarviRex.SecurityType.SECURITY_TYPE_FUTURE:
                        {
                            GarviRex.QuoteDataFuture quoteData = (GarviRex.QuoteDataFuture)QuoteData;
                            if (quoteData == null)
                                return;
                            string Exchange = quoteData.Exchange;
                            Security = quoteData.Security;
                            Month = quoteData.Month;
                            Symbol = quoteData.Symbol;

                            TradingPrice = quoteData.TradingPrice;
                            if (TradingPrice == long.MinValue) TradingPrice = quoteData.ReferencePrice;
                            if (TradingPrice == long.MinValue) TradingPrice = quoteData.YClosedPrice;
                            ReferencePrice = quoteData.ReferencePrice;
                            if (ReferencePrice == long.MinValue) ReferencePrice = quoteData.YClosedPrice;
                            UpperLimitPrice = quoteData.UpperLimitPrice;
                            LowerLimitPrice = quoteData.LowerLimitPrice;
                            Bid = quoteData.Bid;
                            Ask = quoteData.Ask;
                            Change = quoteData.Change;
                            BidVolume = quoteData.BidVolume;
                            AskVolume = quoteData.AskVolume;
                            string EndDate = "";

                            if (quoteData.EndDate != 0)
                                EndDate = quoteData.EndDate.ToString().Substring(0, 4) + "/" + quoteData.EndDate.ToString().Substring(4, 2) + "/" + quoteData.EndDate.ToString().Substring(6, 2);

                            Month = quoteData.Month;
                            SettlementPrice = quoteData.SettlementPrice;
                            // For futures and options, the previous settlement shown is the
                            // quote's ReferencePrice.
                            YesterdaySettlementPrice = quoteData.ReferencePrice;

                            OpeningPrice = quoteData.OpeningPrice;
                        }
                        break;
                    case GarviRex.SecurityType.SECURITY_TYPE_CALL:
                    case GarviRex.SecurityType.SECURITY_TYPE_PUT:
                        {
                            GarviRex.QuoteDataOption quoteData = (GarviRex.QuoteDataOption)QuoteData;
                            if (quoteData == null)
                                return;

                            string Exchange = quoteData.Exchange;
                            Security = quoteData.Security;
                            Month = quoteData.Month;
                            Symbol = quoteData.Symbol;

                            TradingPrice = quoteData.TradingPrice;
                            if (TradingPrice <= 0) TradingPrice = quoteData.ReferencePrice;
                            if (TradingPrice <= 0) TradingPrice = quoteData.YClosedPrice;
                            ReferencePrice = quoteData.ReferencePrice;
                            if (ReferencePrice == long.MinValue) ReferencePrice = quoteData.YClosedPrice;
                            UpperLimitPrice = quoteData.UpperLimitPrice;
                            LowerLimitPrice = quoteData.LowerLimitPrice;
                            Bid = quoteData.Bid;
                            Ask = quoteData.Ask;
                            Change = quoteData.Change;
                            BidVolume = quoteData.BidVolume;
                            AskVolume = quoteData.AskVolume;
                            string EndDate = "";

                            if (quoteData.EndDate != 0)
                                EndDate = quoteData.EndDate.ToString().Substring(0, 4) + "/" + quoteData.EndDate.ToString().Substring(4, 2) + "/" + quoteData.EndDate.ToString().Substring(6, 2);

                            CallPut = quoteData.CallPut;
                            StrikePriceStr = (quoteData.StrikePrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.StrikePrice);

                            Month = quoteData.Month;

                            SettlementPrice = quoteData.SettlementPrice;
                            YesterdaySettlementPrice = quoteData.ReferencePrice;
                            // The option quote's Future symbol. Position rows copy it into Future,
                            // so ticks for that symbol reach them through the Future branch below.
                            Future = quoteData.Future;

                            OpeningPrice = quoteData.OpeningPrice;
                        }
                        break;
                }
                // Ticks for symbols this control has not subscribed are ignored, including ticks
                // arriving after AccountChanged released a symbol.
                if (Symbol == "" || !m_subSymbolList.Contains(Symbol)) return;

                for (int i = 0; i < positionDataList.Count; i++)
                {
                    try
                    {
                        PositionData data = positionDataList[i];
                        //同帳戶報價比較
                        if (data.Symbol == Symbol)
                        {
                            // The first quote carrying a Future fills the row's Future and
                            // subscribes it as a future. Adding it to m_subSymbolList lets its own
                            // ticks pass the filter above.
                            if (Future != "" && (data.Future == null || data.Future == ""))
                            {
                                data.Future = Future;
                                if (!m_subSymbolList.Contains(Future))
                                {
                                    TCoreAPI.Quote.SubSymbol(QuoteAPI, FutureSecurityType, Future);
                                    m_subSymbolList.Add(Future);
                                }
                            }
                            else if (!m_subSymbolList.Contains(Future))
                            {
                                TCoreAPI.Quote.SubSymbol(QuoteAPI, FutureSecurityType, Future);
                                m_subSymbolList.Add(Future);
                            }

                            data.StrikePrice = StrikePriceStr;

                            data.TradingPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, TradingPrice);
                            // When the trade price is absent, the reference price is shown, and
                            // TradingPrice is switched to it for the change and colour below.
                            if (TradingPrice == long.MinValue)
                            {
                                TradingPrice = ReferencePrice;
                                data.TradingPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, ReferencePrice);
                            }
                            data.UpperLimitPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, UpperLimitPrice);
                            data.LowerLimitPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, LowerLimitPrice);
                            data.ReferencePrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, ReferencePrice);
                            data.OpenPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, OpeningPrice);
                            data.SettlementPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, SettlementPrice);
                            data.PrevSettlementPrice = TCoreAPI.Util.ConvertToDisplay(data.Symbol, YesterdaySettlementPrice);
                            TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(Symbol);

                            // Market value is close price × PointValue × signed quantity,
                            // preferring settlement, then trading, then reference price. Close
                            // 100, point value 50 and a sell of 2 give -10,000. When the reference
                            // price fails too, TryParse leaves 0 and the value shows '-'. A
                            // PointValue that does not parse also shows '-'.
                            decimal Point = 0;
                            decimal TempMarketValue = 0;

                            //計算市值
                            if (decimal.TryParse(info.PointValue, out Point))
                            {
                                decimal ClosePrice = decimal.MinValue;
                                if (string.IsNullOrEmpty(data.SettlementPrice) || !decimal.TryParse(data.SettlementPrice, out ClosePrice))
                                {
                                    if (string.IsNullOrEmpty(data.TradingPrice) || !decimal.TryParse(data.TradingPrice, out ClosePrice))
                                    {
                                        decimal.TryParse(data.ReferencePrice, out ClosePrice);
                                    }
                                }

                                if (ClosePrice != decimal.MinValue)
                                {
                                    int Qty = data.Qty;
                                    // Sell rows count negative, so short positions get a negative
                                    // market value and the down colour.
                                    if (data.Side == (int)TCTradeWrapperAPILib.SIDE.SIDE_SELL && data.Qty > 0)
                                        Qty = -data.Qty;
                                    TempMarketValue = ClosePrice * Point * Qty;
                                    if (TempMarketValue == 0)
                                    {
                                        data.MarketValue = "-";
                                    }
                                    else
                                    {
                                        data.MarketValue = TempMarketValue.ToString("N");
                                    }
                                }
                            }
                            else
                            {
                                data.MarketValue = "-";
                            }

                            // The value colour follows the sign of the market value, with 0 left
                            // uncoloured.
                            int Market_ColorPrice = (int)TCoreAPI.Define.PriceColorType.ColorNone;
                            if (TempMarketValue > 0)
                            {
                                Market_ColorPrice = (int)TCoreAPI.Define.PriceColorType.ColorUp;
                            }
                            else if (TempMarketValue < 0)
                            {
                                Market_ColorPrice = (int)TCoreAPI.Define.PriceColorType.ColorDown;
                            }
                            data.ColorValue = Market_ColorPrice;

                            // CalculatePL reads the MarketValue just written, so it must run after
                            // it is set.
                            CalculatePL(data);
                            SendTotalPLToMargin(data.BrokerID + "-" + data.Account);

                            // Change is recomputed from the trade and reference prices when both
                            // exist; otherwise the quote's own Change stays.
                            if (TradingPrice != long.MinValue && ReferencePrice != long.MinValue)
                                Change = TradingPrice - ReferencePrice;

                            string strChange = "";
                            if (Change != long.MinValue)
                            {
                                if (Change > 0)
                                {
                                    // A leading '0 ' after the arrow is removed, so '▲0 x' shows
                                    // as '▲x'. A zero change shows a full-width dash.
                                    strChange = String.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(Symbol, Change)).Replace("▲0 ", "▲");
                                }
                                else if (Change < 0)
                                {
                                    strChange = String.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(Symbol, Math.Abs(Change))).Replace("▼0 ", "▼");
                                }
                                else
                                {
                                    strChange = "－";
                                }
                            }

                            data.Change = strChange;

                            int ColorBid = 0;
                            // Bid and Ask keep their previous text when absent, but their colours
                            // reset to 0.
                            if (Bid != long.MinValue)
                            {
                                data.Bid = TCoreAPI.Util.ConvertToDisplay(data.Symbol, Bid);
                                ColorBid = Common.getColorType((int)DataType, Bid, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                            }
                            data.ColorBid = ColorBid;

                            int ColorAsk = 0;
                            if (Ask != long.MinValue)
                            {
                                data.Ask = TCoreAPI.Util.ConvertToDisplay(data.Symbol, Ask);
                                ColorAsk = Common.getColorType((int)DataType, Ask, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                            }
                            data.ColorAsk = ColorAsk;

                            int colorTrade = Common.getColorType((int)DataType, TradingPrice, ReferencePrice, UpperLimitPrice, LowerLimitPrice);
                            data.ColorTrade = colorTrade;

                            int colorSettle = 0;
                            // Settlement change and percent are filled only while a settlement
                            // price is shown. They use the raw difference between settlement and
                            // reference price.
                            if (data.SettlementPrice != null && data.SettlementPrice != "-" && data.SettlementPrice != "")
                            {
                                colorSettle = Common.getColorType((int)DataType, SettlementPrice, ReferencePrice, UpperLimitPrice, LowerLimitPrice);

                                long cPrice = long.MinValue;
                                if (SettlementPrice != long.MinValue && ReferencePrice != long.MinValue)
                                    cPrice = SettlementPrice - ReferencePrice;

                                string strSettlementPriceChange = "";
                                if (cPrice != long.MinValue)
                                {
                                    if (cPrice > 0)
                                        strSettlementPriceChange = String.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(Symbol, cPrice)).Replace("▲0 ", "▲");
                                    else if (cPrice < 0)
                                        strSettlementPriceChange = String.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(Symbol, Math.Abs(cPrice))).Replace("▼0 ", "▼");
                                    else
                                        strSettlementPriceChange = "-";
                                }

                                data.SettlementPriceChange = strSettlementPriceChange;


                                string strSettlementPricePercentChange = "-";
                                // The percent is the raw difference over the reference price. A
                                // difference of 50 on a reference of 1000 gives '5.00%', and a
                                // zero reference shows '-'.
                                if (cPrice != long.MinValue && ReferencePrice != long.MinValue && ReferencePrice != 0)
                                    strSettlementPricePercentChange = string.Format("{0:0.00}%", (((double)cPrice / (double)ReferencePrice) * 100));

                                data.SettlementPriceChangePercent = strSettlementPricePercentChange;
                            }

                            data.ColorSettlementPrice = colorSettle;

                            data.ColorUpper = (int)TCoreAPI.Define.PriceColorType.ColorUpper;
                            data.ColorLower = (int)TCoreAPI.Define.PriceColorType.ColorLower;
                            long Avg = data.AvgPrice;
                            // The average-price colour compares the row's AvgPrice with the
                            // reference and limit prices using the same colour rule as the quote
                            // prices.
                            int pl_color = Common.getColorType((int)DataType, Avg, ReferencePrice, UpperLimitPrice, LowerLimitPrice);

                            data.ColorAvgPrice = pl_color;
                            data.CallPut = CallPut;
                            data.BidVolume = BidVolume;
                            data.AskVolume = AskVolume;
                            data.Month = Month;
                        }
                        //for 組合單
                        else if (data.Future == Symbol)
                        {
                            // Rows whose Future is this symbol show the future's name as Security
                            // plus Month, its trade price and its change.
                            data.FutureName = Security + " " + Month;
                            data.FutureTradingPrice = TCoreAPI.Util.ConvertToDisplay(Symbol, TradingPrice);

                            if (TradingPrice != long.MinValue && ReferencePrice != long.MinValue)
                                Change = TradingPrice - ReferencePrice;

                            string strChange = "";
                            if (Change != long.MinValue)
                            {
                                if (Change > 0)
                                {
                                    strChange = String.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(Symbol, Change)).Replace("▲0 ", "▲");
                                }
                                else if (Change < 0)
                                {
                                    strChange = String.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(Symbol, Math.Abs(Change))).Replace("▼0 ", "▼");
                                }
                                else
                                {
                                    strChange = "－";
                                }
                            }

                            data.Change = strChange;

                            string strChangePrice = "－";
                            // For example, a change of 20 on a reference of 1000 gives '2.00%'. An
                            // absent change or a zero reference shows a full-width dash.
                            if (Change != long.MinValue && ReferencePrice != long.MinValue && ReferencePrice != 0)
                                strChangePrice = string.Format("{0:0.00}%", (((double)Change / (double)ReferencePrice) * 100));

                            data.FutureChangePercent = strChangePrice;

                            int ColorPrice = Common.getColorType((int)DataType, TradingPrice, ReferencePrice, UpperLimitPrice, LowerLimitPrice);

                            data.ColorFuture = ColorPrice;
                        }
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
            }
            else if (DataType == (int)GarviRex.QUOTE_DATA_TYPE.QUOTE_DATA_TYPE_GREEK)
            {
                // Greek data skips the subscription filter; OnQuoteGreeks matches rows by symbol
                // itself.
                OnQuoteGreeks(QuoteData, SecurityType, null);
            }


        }
        /// <summary>
        /// Scales the Greek values and rounds them to four decimals, or two for IV. Rounds the
        /// theoretical value to the tick's decimals. Writes the results to every row of that
        /// symbol, where per-row figures are multiplied by quantity and by -1 for sells. A failure
        /// on one row is logged and the loop moves on to the next.
        /// </summary>
        private void OnQuoteGreeks(object QuoteData, int SecurityType, PositionData positionData = null)
        {
            try
            {
                string IV = "";
                string Rho = "";
                string Theory = "";
                GarviRex.OptionGreeks quoteData = (GarviRex.OptionGreeks)QuoteData;
                Theory = (quoteData.TheoVal == long.MinValue) ? "" : ((decimal)quoteData.TheoVal / (decimal)10000000000).ToString();
                if (quoteData.Margin != long.MinValue) ((decimal)quoteData.Margin / (decimal)10000000000).ToString();
                // Delta is also divided by 100, so a raw value of 5000000000 gives 0.5 and then
                // 0.005.
                decimal Delta = (quoteData.Delta == long.MinValue) ? 0 : Math.Round(((decimal)quoteData.Delta / (decimal)10000000000) / 100, 4);
                decimal Gamma = (quoteData.Gamma == long.MinValue) ? 0 : Math.Round(((decimal)quoteData.Gamma / (decimal)10000000000), 4);
                decimal Theta = (quoteData.Theta == long.MinValue) ? 0 : Math.Round(((decimal)quoteData.Theta / (decimal)10000000000), 4);
                decimal Vega = (quoteData.Vega == long.MinValue) ? 0 : Math.Round(((decimal)quoteData.Vega / (decimal)10000000000), 4);
                // An absent IV or Rho shows '0' rather than an empty string.
                IV = (quoteData.ImpVol == long.MinValue) ? "0" : String.Format("{0:F" + 2.ToString() + "}", Math.Round(((decimal)quoteData.ImpVol / (decimal)10000000000), 2));

                Rho = (quoteData.Rho == long.MinValue) ? "0" : String.Format("{0:F" + 4.ToString() + "}", Math.Round(((decimal)quoteData.Rho / (decimal)10000000000), 4));


                Theory = (quoteData.TheoVal == long.MinValue) ? "" : ((decimal)quoteData.TheoVal / (decimal)10000000000).ToString();
                if (Theory != "")
                {
                    TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(quoteData.Symbol);
                    double TickSize = 0;
                    int Point = -1;
                    // The number of decimals comes from the tick text: '0.05' gives 2, and a tick
                    // without '.' such as '1' gives 1, because IndexOf returns -1. A tick that
                    // does not parse gives 0.
                    if (double.TryParse(info.TickSize, out TickSize))
                    {
                        string TickSizeStr = TickSize.ToString();
                        Point = TickSizeStr.Length - TickSizeStr.IndexOf('.') - 1;
                    }
                    else
                    {
                        Point = 0;
                    }
                    // Midpoints round away from zero, so 12.345 at two decimals gives 12.35.
                    Theory = string.Format("{0:F" + Point.ToString() + "}", Math.Round(Decimal.Parse(Theory), Point, MidpointRounding.AwayFromZero));
                }


                // Every row with the quote's symbol is updated, whichever account it belongs to.
                for (int i = 0; i < positionDataList.Count; i++)
                {
                    try
                    {
                        PositionData data = positionDataList[i];
                        {
                            if (data.Symbol == quoteData.Symbol)
                            {
                                int qty = 1;
                                // Sell rows flip the sign of the quantity figures.
                                if (data.Side == (int)TCTradeWrapperAPILib.SIDE.SIDE_SELL)
                                    qty = -1;

                                string StrDelta = string.Format("{0:F" + 4.ToString() + "}", Delta);
                                string StrGamma = string.Format("{0:F" + 4.ToString() + "}", Gamma);
                                string StrTheta = string.Format("{0:F" + 4.ToString() + "}", Theta);
                                string StrVega = string.Format("{0:F" + 4.ToString() + "}", Vega);
                                // For example, a Delta of 0.005 on a sell of 3 gives 0.005 × 3 ×
                                // -1, shown as -0.0150.
                                string StrDeltaQty = String.Format("{0:F" + 4.ToString() + "}", Delta * (decimal)data.Qty * qty);
                                string StrGammaQty = String.Format("{0:F" + 4.ToString() + "}", Gamma * (decimal)data.Qty * qty);
                                string StrThetaQty = String.Format("{0:F" + 4.ToString() + "}", Theta * (decimal)data.Qty * qty);
                                string StrVegaQty = String.Format("{0:F" + 4.ToString() + "}", Vega * (decimal)data.Qty * qty);

                                data.IV = IV;
                                // Futures rows, with symbols starting 'TC.F.', show Delta 1.0000
                                // regardless of quantity. Their Gamma, Theta and Vega columns
                                // still use the quote.
                                if (quoteData.Symbol.StartsWith("TC.F."))
                                {
                                    data.Delta = String.Format("{0:F" + 4.ToString() + "}", 1);
                                }
                                else
                                {
                                    data.Delta = StrDeltaQty;
                                }
                                data.Gamma = StrGammaQty;
                                data.Theta = StrThetaQty;
                                data.Vega = StrVegaQty;

                                // The upper-case fields keep per-unit values, without quantity or
                                // side applied.
                                data.GAMMA = Gamma;
                                data.DELTA = Delta;
                                data.THETA = Theta;
                                data.VEGA = Vega;
                                data.Rho = Rho;

                                data.Theory = Theory;

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion


        #region 資金帳號
        //計算總損益的方法

        #region SendTotalPLToMargin
        private void SendTotalPLToMargin(string broker_acc)
        {
        }
        #endregion
        #region CountTotalPL
        /// <summary>
        /// Sums the P/L of shown rows of one account that still have buy or sell quantity,
        /// converted into the CurrencyToSystem of the account's first margin row. With no margin
        /// row that currency is empty. Any exception returns 0.
        /// </summary>
        private decimal CountTotalPL(string broker_acc)
        {
            try
            {
                decimal TotalPL = 0;

                // broker_acc is in BrokerID-Account form, matching both margin and position rows.
                string CurrencyToSystem = "";
                foreach (MarginData data in marginDataList)
                {
                    if (data.BrokerID + "-" + data.Account == broker_acc)
                    {
                        CurrencyToSystem = data.CurrencyToSystem;
                        break;
                    }
                }

                foreach (PositionData data in positionDataList.ToList())
                {
                    if (data.BrokerID + "-" + data.Account == broker_acc)
                    {
                        // A row with both SumBuyQty and SumSellQty at 0 adds nothing, whatever its
                        // PL text says.
                        if (data.SumBuyQty != 0 || data.SumSellQty != 0)
                        {
                            if (data.IsShow)
                            {
                                decimal PL = 0;
                                if (decimal.TryParse(data.PL, out PL))
                                {
                                    decimal ExchangeRate = 0;
                                    decimal.TryParse(TCoreAPI.Util.GetCurrencyExchangeRate(data.Currency + "/" + CurrencyToSystem), out ExchangeRate);

                                    // A rate that does not parse is 0 here and is multiplied in,
                                    // so that row adds nothing to the total.
                                    PL *= ExchangeRate;

                                    TotalPL = TotalPL + PL;
                                }
                            }
                        }
                    }
                }
                return TotalPL;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                return 0;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Sets a row's PL and colour, then refreshes its account's margin figures. Rows whose
        /// MarketValue is missing or '-' are skipped entirely. With a quantity, PL is MarketValue -
        /// Cost, so '10,000.00' minus '9,500.00' gives 500. With zero quantity it is the average
        /// price, negated when the buy average is above the sell average, times PointValue.
        /// </summary>
        private void CalculatePL(PositionData data)
        {
            if (data.MarketValue == null || data.MarketValue == "-")
                return;

            try
            {
                int Qty = data.Qty;

                decimal MarketValue = 0;
                // decimal.TryParse accepts the group separators of the 'N' text, and unparsable
                // text counts as 0.
                decimal.TryParse(data.MarketValue, out MarketValue);

                decimal Cost = 0;
                decimal.TryParse(data.Cost, out Cost);

                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(data.Symbol);
                // AvgPrice arrives as a long and is divided by 10000000000, so a raw 25000000000
                // gives 2.5.
                decimal AvgPrice = (decimal)data.AvgPrice / (decimal)10000000000;
                decimal TempPL = 0;

                // For example, an average of 2.5, a buy average above the sell average and a
                // PointValue of 50 give -2.5 × 50 = -125. Without a parsable PointValue, the
                // unmultiplied price is used.
                if (Qty == 0)
                {
                    decimal buyavgprice = 0;
                    decimal sellavgprice = 0;
                    decimal.TryParse(data.BuyAvgPrice, out buyavgprice);
                    decimal.TryParse(data.SellAvgPrice, out sellavgprice);

                    if (buyavgprice > sellavgprice)
                    {
                        TempPL = AvgPrice * -1;
                    }
                    else
                    {
                        TempPL = AvgPrice * 1;
                    }

                    decimal pointvalue = 0;
                    if (decimal.TryParse(info.PointValue, out pointvalue))
                    {
                        TempPL = TempPL * pointvalue;
                    }
                }
                else
                    TempPL = MarketValue - Cost;

                // The colour follows the sign of the result, with 0 left uncoloured.
                data.PL = ((double)TempPL).ToString("N");

                int profitColorPrice = (int)TCoreAPI.Define.PriceColorType.ColorNone;
                if (TempPL == 0) //未沖銷
                {
                    profitColorPrice = (int)TCoreAPI.Define.PriceColorType.ColorNone;
                }
                else if (TempPL > 0)
                {
                    profitColorPrice = (int)TCoreAPI.Define.PriceColorType.ColorUp;
                }
                else if (TempPL < 0)
                {
                    profitColorPrice = (int)TCoreAPI.Define.PriceColorType.ColorDown;
                }

                data.ColorPL = profitColorPrice;

                MarginData marginData = null;
                string an_bID = data.BrokerID + "-" + data.Account;
                // Without a margin row for the account, only the position row changes.
                if (dict_marginData.ContainsKey(an_bID))
                {
                    marginData = dict_marginData[an_bID];

                    // Sets the same OpenTradeEquity, FutOpenTradeEquity, FutureTodayPL,
                    // MarketValue and RefRisk fields as the margin branch, skipping symbols
                    // containing '^'. totalPL sums row PL as stored, futPL covers symbols starting
                    // 'TC.F.', and totalDynamic sums option market values converted by any
                    // positive rate.
                    decimal totalPL = 0, futPL = 0, totalDynamic = 0;
                    foreach (var data2 in dict_positionData.Values)
                    {
                        if (
                            data2.BrokerID == marginData.BrokerID &&
                            data2.Account == marginData.Account &&
                            !(data2.Symbol.Contains("^"))
                            )
                        {
                            decimal ExchangeRate = 0;
                            // The rate is applied only to option market values below, not to the
                            // PL sums.
                            decimal.TryParse(TCoreAPI.Util.GetCurrencyExchangeRate(data2.Currency + "/" + marginData.CurrencyToSystem), out ExchangeRate);

                            decimal TempPL2 = 0;
                            if (data2.PL != null && data2.PL.Length > 0 && decimal.TryParse(data2.PL, out TempPL2))
                            {
                                totalPL += TempPL2;

                                if (data2.Symbol.IndexOf("TC.F.") == 0)
                                    futPL += TempPL2;
                            }

                            TempPL2 = 0;
                            if (data2.Symbol.IndexOf("TC.O.") == 0 && (data2.MarketValue != null && data2.MarketValue.Length > 0) && decimal.TryParse(data2.MarketValue, out TempPL2))
                            {
                                if (ExchangeRate > 0)
                                    TempPL2 *= ExchangeRate;

                                totalDynamic += TempPL2;
                            }
                        }
                    }
                    marginData.OpenTradeEquity = totalPL.ToString("N");
                    marginData.FutOpenTradeEquity = futPL.ToString("N");

                    decimal GrossPLCal = 0;
                    decimal.TryParse(marginData.GrossPL, out GrossPLCal);
                    // Today's futures P/L is the margin row's GrossPL plus futPL, with an empty
                    // GrossPL counted as 0.
                    marginData.FutureTodayPL = (GrossPLCal + futPL).ToString("N");

                    decimal IDynamicCal = 0;
                    decimal.TryParse(marginData.Dynamic, out IDynamicCal);
                    decimal MarketValueCal = IDynamicCal + totalDynamic;
                    marginData.MarketValue = MarketValueCal.ToString("N");

                    decimal CurrMarginCal = 0;
                    decimal.TryParse(marginData.CurrMargin, out CurrMarginCal);
                    // An empty CurrMargin parses as 0 and gives '0.00%'. A zero market value gives
                    // Infinity or NaN from the double division instead of throwing.
                    double Risk = (double)CurrMarginCal / (double)MarketValueCal * 100.0;
                    marginData.RefRisk = Risk.ToString("F2") + "%";

                    dict_marginData[an_bID] = marginData;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #region RegisterMessage & ResetQuoteData
        /// <summary>
        /// Empties the shared account, margin, position and report state and clears
        /// selectedAccount. strSelectedAccount and List_marginData keep their contents. An
        /// exception is logged and leaves the remaining collections untouched.
        /// </summary>
        private void ResetAccountData()
        {
            try
            {
                accountMap.Clear();
                dict_accountName.Clear();
                accountDataList.Clear();
                selectedAccount = null;

                //資金頁面
                marginDataList.Clear();
                dict_marginData.Clear();

                //委託回報
                positionDataList.Clear();
                mutilpositionDataList.Clear();
                dict_positionData.Clear();

                reportDataList.Clear();
                ReportIDList.Clear();
                reportMap.Clear();

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion


        #region TradeAPI
        /// <summary>
        /// Creates the shared trade client, wires the account, report and reset handlers and only
        /// then connects: the account list, positions and report reset the core sends once
        /// connected fill the combo, positions and reports.
        /// </summary>
        private void InitTradeAPI()
        {
            try
            {
                TCTradeWrapperAPILib.CTCTradeAPIEx api = new TCTradeWrapperAPILib.CTCTradeAPIEx();
                api.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                api.OnExecutionReport += TradeAPI_OnExecutionReport;
                api.OnReportReset += TradeAPI_OnReportReset;
                // TradeAPI is assigned before Connect, because the handlers read data back through
                // TradeAPI.GetAccountData and TradeAPI.GetReportData.
                TradeAPI = api;
                // The connection arguments are passed exactly as written.
                api.Connect(".", "", "", 0);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

        #region QuoteAPI
        /// <summary>
        /// Connects the shared quote client when one is set; while QuoteAPI is null it does
        /// nothing.
        /// </summary>
        private void ConnectQuote()
        {
            try
            {
                if (QuoteAPI != null)
                {
                    TCoreAPI.Quote.Connect(QuoteAPI, 0);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

        #region Common
        #region 單例 功能：進行下單/改單，自動釣出。
        #region PlaceFutureOptionOrder
        //一般委託
        public static void PlaceFutureOptionOrder(string symbol, string contract, string exchange, 
            string price, string stopPrice, int qty,
            Defines.BuySell buySell, Defines.OrderType orderType, Defines.TimeInForce timeInForce, Defines.PositionEffect positionEffect, string strategy, String userkey3)
        {
            // Places one order for selectedAccount after the user confirms it in
            // OrderConfirmWindow. It returns without any message for an empty symbol, a quantity
            // of zero or less, no selected account or no trade client.
            if (symbol == string.Empty || qty <= 0)
                return;
            if (selectedAccount == null)
                return;
            if (TradeAPI == null)
                return;

            string account = selectedAccount.Account;
            string brokerID = selectedAccount.BrokerID;
            string brokerName = selectedAccount.BrokerName;

            //交易所一致性檢查
            if ((":" + selectedAccount.GetStringItem("OrderExchange") + ":").IndexOf(":" + exchange + ":") < 0)
            {
                // The exchange must be one of the colon-separated OrderExchange entries. With
                // 'A:B', the text ':A:B:' contains ':B:', so 'B' passes, while 'AB' fails and this
                // message box is shown.
                MessageBox.Show(I4Framework.Func.GetResource("Order.OrderBox.m03").ToString());
                return;
            }

            string buySellStr = "";
            String buySellStrCode = "Data";
            // buySellStrCode is the style name passed to the buy/sell, open/close and type rows of
            // the dialog: 'Buy', 'Sell', or 'Data' for any other side.
            if (buySell == Defines.BuySell.Buy)
            {
                buySellStrCode = "Buy";
                buySellStr = I4Framework.Func.GetResource("Order.OrderBox.c01").ToString();
            }
            else if (buySell == Defines.BuySell.Sell)
            {
                buySellStrCode = "Sell";
                buySellStr = I4Framework.Func.GetResource("Order.OrderBox.c02").ToString();
            }
            // Both prices are converted to the trade client's long form by the symbol's rules
            // before the dialog is shown.
            long longPrice = TCoreAPI.Util.ConvertToTrade(symbol, price);
            long longStopPrice = TCoreAPI.Util.ConvertToTrade(symbol, stopPrice);

            string positionEffectStr = "";
            switch (positionEffect)
            {
                case Defines.PositionEffect.Open:
                    positionEffectStr = I4Framework.Func.GetResource("Order.OrderBox.c04").ToString();
                    break;
                case Defines.PositionEffect.Close:
                    positionEffectStr = I4Framework.Func.GetResource("Order.OrderBox.c05").ToString();
                    break;
                case Defines.PositionEffect.Auto:
                    positionEffectStr = I4Framework.Func.GetResource("Order.OrderBox.c03").ToString();
                    break;
            }

            string orderTypeStr = "";
            switch (orderType)
            {
                case Defines.OrderType.Market:
                    orderTypeStr = I4Framework.Func.GetResource("Order.OrderBox.c07").ToString();
                    break;
                case Defines.OrderType.Limit:
                    orderTypeStr = I4Framework.Func.GetResource("Order.OrderBox.c06").ToString();
                    break;
                case Defines.OrderType.Stop:
                    orderTypeStr = I4Framework.Func.GetResource("Order.OrderBox.c08").ToString();
                    break;
                case Defines.OrderType.StopLimit:
                    orderTypeStr = I4Framework.Func.GetResource("Order.OrderBox.c09").ToString();
                    break;
            }

            string timeInForceStr = "";
            // Labels for side, open/close, order type and time in force come from resources and
            // are used only for the log and the dialog.
            timeInForceStr = TCoreAPI.Util.GetTimeInForceText((int)timeInForce);

            string condition = "";
            if (orderType == Defines.OrderType.Market ||
                orderType == Defines.OrderType.Stop)
            {
                //symbol mark price
                condition = I4Framework.Func.GetResource("").ToString();
            }
            
            try
            {
                I4Framework.Func.SystemLogger(LogStatus.Trace, "AccountManager", "[PlaceFutureOptionOrder] show OrderConfirmWindow "
                    + "●[Contracts]" + contract + " "
                    + "●[Account]" + account + " "
                    + "●[Broker]" + brokerName + " "
                    + "●[Exchange]" + exchange + " "
                    + "●[BuySell]" + buySellStr + " "
                    + "●[OpenClose]" + positionEffectStr + " "
                    + "●[Type]" + orderTypeStr + " / " + timeInForceStr + " "
                    + "●[StopPrice]" + stopPrice + " "
                    + "●[Price]" + price + " "
                    + "●[Qty]" + qty);

                // The dialog rows follow a fixed order, and the stop price row appears only when
                // stopPrice is not empty.
                OrderConfirmWindow dlg = new OrderConfirmWindow();
                dlg.SubTitle = I4Framework.Func.GetResource("Order.OrderBox.s11", "Confirm Order").ToString();
                dlg.AddData(I4Framework.Func.GetResource("Order.OrderBox.s12", "Contracts").ToString(), contract, "Header", "Header", "Data", "Data");//合約
                dlg.AddData(I4Framework.Func.GetResource("Order.OrderBox.s13", "Account").ToString(), account, "Header", "Header", "Data", "Data");//帳號
                dlg.AddData(I4Framework.Func.GetResource("Order.OrderBox.s14", "Broker").ToString(), brokerName, "Header", "Header", "Data", "Data");//公司
                dlg.AddData(I4Framework.Func.GetResource("Order.OrderBox.s15", "Exchange").ToString(), exchange, "Header", "Header", "Data", "Data");//交易所
                dlg.AddData(I4Framework.Func.GetResource("Order.OrderBox.s16", "BuySell").ToString(), buySellStr, "Header", "Header", buySellStrCode, "Data");//買賣 色(買/紅-買;賣/綠-賣)
                dlg.AddData(I4Framework.Func.GetResource("Order.OrderBox.s17", "OpenClose").ToString(), positionEffectStr, "Header", "Header", buySellStrCode, "Data");//開平 色(Open/紅-買;Close/綠-賣)
                dlg.AddData(I4Framework.Func.GetResource("Order.OrderBox.s18", "Type").ToString(), orderTypeStr + " / " + timeInForceStr, "Header", "Header", buySellStrCode, "Data");//Type
                if (stopPrice != String.Empty)
                {
                    dlg.AddData(I4Framework.Func.GetResource("Order.OrderBox.s20", "StopPrice").ToString(), stopPrice, "Header", "Header", "Data", "Data");//觸價
                }
                dlg.AddData(I4Framework.Func.GetResource("Order.OrderBox.s19", "Price").ToString(), price, "Header", "Header", "Data", "Data");//委託價格
                dlg.AddData(I4Framework.Func.GetResource("Order.OrderBox.s21", "Qty").ToString(), qty.ToString(), "Header", "Header", "Data", "Data");//委託數量
                dlg.RecalculateLayout();
                // Anything other than an explicit true result cancels without ordering.
                if (dlg.ShowDialog() != true)
                    return;

                NOPFutOpt data = new NOPFutOpt();
                data.Symbol = symbol;
                data.BrokerID = brokerID;
                data.Account = account;
                data.OrderQty = qty;
                data.Strategy = strategy;
                // UserKey1 carries the logged-in member ID, the same field AddReportData later
                // shows from reports.
                data.UserKey1 = TCoreAPI.Member.MemberID;
                data.UserKey2 = "";
                data.UserKey3 = userkey3;

                data.Side = (int)buySell;
                data.TimeInForce = (int)timeInForce;
                data.PositionEffect = (int)positionEffect;
                data.OrderType = (int)orderType;
                #region Price Set
                // The broker's order-type matrix for this account and symbol is upper-cased. It
                // decides whether stop orders are native: Synthetic becomes 0 when the matrix
                // lists the type and 1 otherwise.
                var ordertype = TradeAPI.GetOrderTypeMatrix(data.BrokerID, data.Account, data.Symbol, 0).ToUpper();
                switch (orderType)
                {
                    case Defines.OrderType.Market:
                        data.Price = "0";
                        break;
                    case Defines.OrderType.Limit:
                        data.Price = Convert.ToString(longPrice);
                        break;
                    case Defines.OrderType.Stop:
                        if (ordertype.Contains("STOP:"))
                            data.Synthetic = 0;
                        else
                            data.Synthetic = 1;
                        // A stop order sends the price argument as StopPrice and 0 as Price. The
                        // stopPrice argument is used only for stop-limit orders.
                        data.StopPrice = Convert.ToString(longPrice);
                        data.Price = "0";//市價 委託價0
                        break;
                    case Defines.OrderType.StopLimit:
                        // Stop-limit accepts either spelling in the matrix and sends both
                        // converted prices.
                        if (ordertype.Contains("STOPLIMIT:") || ordertype.Contains("STOP_LIMIT:"))
                            data.Synthetic = 0;
                        else
                            data.Synthetic = 1;
                        data.StopPrice = Convert.ToString(longStopPrice);
                        data.Price = Convert.ToString(longPrice);
                        break;
                }
                #endregion

                // A return below RET_OK shows the client's error text in a modal dialog over the
                // main window. The order log below is written either way.
                int retCode = TradeAPI.NewOrder2((int)TCTradeWrapperAPILib.ORDER_DATA_TYPE.ORDER_DATA_TYPE_NOP, data);
                if (retCode < (int)TCTradeWrapperAPILib.RETCODE.RET_OK)
                {
                    var msg = TCoreAPI.Util.GetNewOrderErrorMsg(retCode);
                    I4Framework.Func.SystemLogger(LogStatus.Trace, null, "[New Order] error message = " + msg);
                        
                    TCoreAPI.DialogWindow w = new TCoreAPI.DialogWindow(false)
                    {
                        Owner = Application.Current.MainWindow,
                        txtBlock1 = { Text = msg },
                        checkBox = { Visibility = Visibility.Collapsed },
                        btn_no = { Visibility = Visibility.Collapsed }
                    };
                    w.ShowDialog();
                }

                // The log reads every order field. An exception while building it is caught and
                // logged like any other failure in this method.
                I4Framework.Func.SystemLogger(LogStatus.Trace, null, "[New Order]"
                    + " ●[Symbol]" + data.Symbol.ToString()
                    + " ●[BrokerID]" + data.BrokerID.ToString()
                    + " ●[Account]" + data.Account.ToString()
                    + " ●[OrderQty]" + data.OrderQty.ToString()
                    + " ●[UserKey1]" + data.UserKey1.ToString()
                    + " ●[UserKey2]" + data.UserKey2.ToString()
                    + " ●[UserKey3]" + data.UserKey3.ToString()
                    + " ●[Side]" + data.Side.ToString()
                    + " ●[OrderType]" + data.OrderType.ToString()
                    + " ●[PositionEffect]" + data.PositionEffect.ToString()
                    + " ●[TimeInForce]" + data.TimeInForce.ToString()
                    + " ●[Price]" + data.Price.ToString()
                    + " ●[StopPrice]" + data.StopPrice.ToString()
                    + " ●[TouchPrice]" + data.TouchPrice.ToString()
                    + " ●[TouchField]" + data.TouchField.ToString()
                    + " ●[TouchCondition]" + data.TouchCondition.ToString()
                    + " ●[GroupType]" + data.GroupType.ToString()
                    + " ●[GroupID]" + data.GroupID.ToString()
                    + " ●[ExtCommands]" + data.ExtCommands.ToString());
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
