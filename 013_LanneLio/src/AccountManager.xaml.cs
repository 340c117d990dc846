/*
 * Hosts the account picker and the quote, trade and message connection indicators for the trading
 * dock, and keeps process-wide caches that other panels read through static members. The
 * constructor starts a background thread that creates the trade API, subscribes to its events and
 * registers for framework messages. Account updates rebuild dict_AcctData off the UI thread, then
 * marshal combo changes to the dispatcher. Changing the selection publishes "BrokerID-Account" to
 * other panels. Position updates fill dict_positionData for GetPositionData. A terminal disconnect
 * empties every cache and the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;
using TCTradeWrapperAPILib;
using I4Framework;
using System.Runtime.CompilerServices;
using DataObject = TCoreAPI.DataObject;

namespace LanneLio
{
    /// <summary>
    /// AccountManager.xaml 的互動邏輯
    /// </summary>
    public partial class AccountManager : System.Windows.Controls.UserControl
    {
        //main trade API
        private bool IsRunTCoreCreate = false;
        /// <summary>
        /// Assigned on the creation thread before Connect is called, so event handlers that fire
        /// before that assignment see null; the position handlers check for this and return.
        /// </summary>
        private CTCTradeAPIEx TradeAPI = null;
        /// <summary>
        /// Static, so every instance of this control and any other class shares one selected
        /// account; it is set by the selection handler and cleared on a terminal disconnect.
        /// </summary>
        public static adiAccountItem selectedAccount = null;
        public static readonly string BaseCurrency = "Base";
        /// <summary>
        /// Holds "BrokerID-Account" of the current selection and answers every account request
        /// message; it starts empty until an account is chosen.
        /// </summary>
        public static string strSelectedAccount = "";
        /// <summary>
        /// Starts at BaseCurrency; nothing in this class changes it.
        /// </summary>
        public static string strSelectedCurrency = BaseCurrency;

        /// <summary>
        /// Display key of the last chosen combo item, persisted as the "LanneLio.Account" property
        /// so the same account is reselected when the list is rebuilt or reconnected.
        /// </summary>
        private string strLastAcctItem = "";
        private Brush BrushUp = null;
        private Brush BrushDn = null;
        private Brush BrushComboAccount_BG = null;
        private Brush BrushAccountDisconnect = null;
        /// <summary>
        /// Each account is stored under two keys: the display key (prefix + Account + "(" +
        /// AccountName + ")") used by the combo, and "Account-BrokerID" used to match margin rows.
        /// </summary>
        public static Dictionary<string, adiAccountItem> dict_AcctData = new Dictionary<string, adiAccountItem>();
        /// <summary>
        /// Keyed by "BrokerID-Account-OBType-Currency"; list_MarginData holds the same MarginData
        /// objects so stale rows can be found by their account fields.
        /// </summary>
        private static Dictionary<string, MarginData> dict_MarginData = new Dictionary<string, MarginData>();
        private static List<MarginData> list_MarginData = new List<MarginData>();
        // Store [Account - Symbol]  - [Position type & Average Price] pairs(ex: ["1234567-9180" - "1@25000"])
        private static Dictionary<string, string> dict_positionData = new Dictionary<string, string>();

        /// <summary>
        /// 判斷是否使用新的帳號前綴字串的邏輯
        /// </summary>
        private bool IsEnableAccountOBType = false;
        /// <summary>
        /// Prefix texts read from resources only when the account-prefix option is on; otherwise
        /// they stay empty and GetAccountKeyPrefix returns "".
        /// </summary>
        private string m_sInnerText = "";
        private string m_sOBText = "";
        private string m_sBothText = "";

        /// <summary>
        /// Display keys that currently have an item in comboAccount; UpdateAccount compares each
        /// new account snapshot against it to decide what to add, mark or remove.
        /// </summary>
        HashSet<string> allAccountSet = new HashSet<string>();
        /// <summary>
        /// Every distinct account-update log line already written, so each combination is logged
        /// only once for this instance.
        /// </summary>
        HashSet<string> accountInfoSet = new HashSet<string>();

        /// <summary>
        /// Captured once so every log line from this instance carries the same tag and can be told
        /// apart from other instances.
        /// </summary>
        int m_hashCode = 0;

        #region Main Function
        /// <summary>
        /// Sets fonts, brushes and prefix texts, then returns while the trade API is still being
        /// created on another thread.
        /// </summary>
        public AccountManager()
        {
            InitializeComponent();

            m_hashCode = this.GetHashCode();

            //設定字體及底色
            {
                // Fonts change only when "EnableFontSize" is "1"; otherwise the control keeps its
                // XAML size.
                string chkFontSize = Func.GetAppGlobalPermanentData("EnableFontSize", "0", false);
                if (chkFontSize == "1")
                {
                    // The default passed here is chkFontSize, which is "1" at this point, so an
                    // unset "FontSize" falls into the small case.
                    string size = Func.GetAppGlobalPermanentData("FontSize", chkFontSize, false);
                    string fontSize = "13";
                    // A size of "2" reads "DockTrader.FontSize.Medium" with default "13"; any
                    // value outside 1 to 3 keeps "13".
                    switch (size)
                    {
                        //小一片
                        case "1": fontSize = Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(); break;
                        //中間大小
                        case "2": fontSize = Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(); break;
                        //大一點
                        case "3": fontSize = Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(); break;
                    }
                    // The chosen property must parse as a number, because double.Parse is called
                    // without a guard.
                    double dSize = double.Parse(fontSize);
                    this.FontSize = dSize;
                    comboAccount.FontSize = dSize;
                    text_notLogin.FontSize = dSize;
                }
            }

            // BrushUp marks an error state and BrushDn a connected state on the three status
            // indicators.
            BrushUp = Func.GetResource("DockQuote_FG_Up") as Brush;
            BrushDn = Func.GetResource("DockQuote_FG_Down") as Brush;
            BrushAccountDisconnect = Func.GetResource("ComboBoxDisconnect_BG") as Brush;

            #region 帳號前綴字串的邏輯
            // The three prefix texts are loaded only when the option is "1", which is also the
            // only time GetAccountKeyPrefix uses them.
            if (Func.GetAppGlobalPermanentData("EnableAccountOBType", "", false) == "1")
            {
                IsEnableAccountOBType = true;
                m_sInnerText = Func.GetResource("LanneLio.AccountManager.InnerText", "").ToString();
                m_sOBText = Func.GetResource("LanneLio.AccountManager.OBText", "").ToString();
                m_sBothText = Func.GetResource("LanneLio.AccountManager.BothText", "").ToString();
            }
            #endregion

            //the T Core API maybe very slow to create,  call it early
            Thread thread = new Thread(new ThreadStart(RunTCoreCreate));
            // The constructor does not wait for this thread, so TradeAPI can still be null when
            // the control is first shown.
            thread.Priority = ThreadPriority.Highest;
            thread.Start();
        }
        /// <summary>
        /// 建立交易API: the main trade client, with its topic, connection and account events,
        /// connected to the trading core and shared with the dock's panels as
        /// "DockTrader.TradeAPI". Symbol changes are forwarded and the selected account answered
        /// once it exists.
        /// </summary>
        private void RunTCoreCreate()
        {
            try
            {
                // Events are attached before Connect so no topic, command or account callback
                // raised during connection is lost.
                CTCTradeAPIEx api = new CTCTradeAPIEx();
                api.OnSetTopic += TradeAPI_OnSetTopic;
                api.OnCommandMsg += TradeAPI_OnCommandMsg;
                api.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                TradeAPI = api;
                // Only the "App_ConnectionStatus" topic is handled in TradeAPI_OnSetTopic; other
                // topics are ignored there.
                api.TopicSub("App_ConnectionStatus");
                // The registrations come after TradeAPI is assigned, so OnFrameworkMessageEx can
                // publish through TradeAPI when an "I4_ChangeSymbol" message arrives.
                Func.RegisterMessage(this, "I4_ChangeSymbol");
                Func.RegisterMessage(this, "DockTrader_RequestSelectedAccount");
                Func.RegisterMessage(this, "OrderManager_ChangeProductType");
                // The return code is only logged; a failed connect still leads to sharing the API
                // below.
                int rc = api.Connect(".", Func.GetAppGlobalPermanentData("TCSystemName", "", false), Util.RSADecrypt(Prop.AppServiceKey), 0);
                WriteLog("TradeAPI connect return = " + rc);
                // Other dock panels get this same API instance under "DockTrader.TradeAPI" once
                // Connect has returned.
                Func.Share("DockTrader.TradeAPI", api);
            }
            catch (Exception ex)
            {
                // Any failure during creation is logged and TradeAPI keeps whatever value it had,
                // possibly null.
                WriteLog(string.Format("{0}", ex), Define.LogStatus.ERROR);
            }
        }
        /// <summary>
        /// Loaded can fire again when the control is re-added to the visual tree, so the flag
        /// limits this setup to the first time.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsRunTCoreCreate == false)
            {
                IsRunTCoreCreate = true;
                // A key already set by the selection handler wins over the persisted property.
                if (String.IsNullOrWhiteSpace(strLastAcctItem))
                {
                    strLastAcctItem = Func.GetAppCommonProperty("LanneLio.Account", "").ToString();
                }
                // The original combo background is captured once so a reconnected account can be
                // restored to it after the disconnect brush was applied.
                if (BrushComboAccount_BG == null)
                {
                    BrushComboAccount_BG = comboAccount.Background;
                }

            }
        }
        #endregion

        #region TradeAPI Events
        /// <summary>
        /// Raised on the API's thread; UI changes are pushed to the dispatcher and every other
        /// topic is ignored.
        /// </summary>
        private void TradeAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            if (strTopic == "App_ConnectionStatus")
            {
                WriteLog(string.Format("strTopic={0}, lParam={1}, strParam={2}", strTopic, lParam, strParam));
                // InvokeAsync queues the update without blocking the API callback thread.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        // strParam picks the indicator and lParam its state: an error uses
                        // BrushUp, logging in uses orange and connected uses BrushDn; any other
                        // lParam leaves the indicator unchanged.
                        switch (strParam)
                        {
                            case "Quote":
                                string sQuoteStatus = "行情連線";
                                switch (lParam)
                                {
                                    case (int)eTCoreConnectionStatus.StatusError:
                                        tbQuoteConnectStatus.Foreground = BrushUp;
                                        tbQuoteConnectStatus.ToolTip = sQuoteStatus + "異常";
                                        break;
                                    case (int)eTCoreConnectionStatus.StatusLoggingIn:
                                        tbQuoteConnectStatus.Foreground = System.Windows.Media.Brushes.Orange;
                                        tbQuoteConnectStatus.ToolTip = sQuoteStatus + "異常";
                                        break;
                                    case (int)eTCoreConnectionStatus.StatusConnected:
                                        tbQuoteConnectStatus.Foreground = BrushDn;
                                        tbQuoteConnectStatus.ToolTip = sQuoteStatus + "正常";
                                        break;
                                }
                                break;
                            case "Trade":
                                string sTradeStatus = "交易連線";
                                switch (lParam)
                                {
                                    case (int)eTCoreConnectionStatus.StatusError:
                                        tbTradeConnectStatus.Foreground = BrushUp;
                                        tbTradeConnectStatus.ToolTip = sTradeStatus + "異常";
                                        // Both the error and the logging-in states disable the
                                        // order manager's trade buttons; only the connected state
                                        // enables them again.
                                        Func.SendMessage(this, Define.MessageType.RawPacket, null, "OrderManager_DisableTradeButtons");
                                        break;
                                    case (int)eTCoreConnectionStatus.StatusLoggingIn:
                                        tbTradeConnectStatus.Foreground = System.Windows.Media.Brushes.Orange;
                                        tbTradeConnectStatus.ToolTip = sTradeStatus + "異常";
                                        Func.SendMessage(this, Define.MessageType.RawPacket, null, "OrderManager_DisableTradeButtons");
                                        break;
                                    case (int)eTCoreConnectionStatus.StatusConnected:
                                        tbTradeConnectStatus.Foreground = BrushDn;
                                        tbTradeConnectStatus.ToolTip = sTradeStatus + "正常";
                                        // Sent on every connected notice, so the buttons are
                                        // re-enabled after each reconnect.
                                        Func.SendMessage(this, Define.MessageType.RawPacket, null, "OrderManager_EnableTradeButtons");
                                        break;
                                }
                                break;
                            case "Message":
                                string sMessageStatus = "訊息連線";
                                switch (lParam)
                                {
                                    case (int)eTCoreConnectionStatus.StatusError:
                                        tbMessageConnectStatus.Foreground = BrushUp;
                                        tbMessageConnectStatus.ToolTip = sMessageStatus + "異常";
                                        break;
                                    case (int)eTCoreConnectionStatus.StatusLoggingIn:
                                        tbMessageConnectStatus.Foreground = System.Windows.Media.Brushes.Orange;
                                        tbMessageConnectStatus.ToolTip = sMessageStatus + "異常";
                                        break;
                                    case (int)eTCoreConnectionStatus.StatusConnected:
                                        tbMessageConnectStatus.Foreground = BrushDn;
                                        tbMessageConnectStatus.ToolTip = sMessageStatus + "正常";
                                        break;
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(string.Format("{0}", ex), Define.LogStatus.ERROR);
                    }
                });
            }
        }
        /// <summary>
        /// Maps this other status enum onto the same three indicators with the same colours as
        /// TradeAPI_OnSetTopic, but sends no trade-button messages.
        /// </summary>
        private void QuoteAdvAPI_OnStatusInfoUpdate(string bstrType, int Status)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    switch (bstrType)
                    {
                        case "Quote":
                            string sQuoteStatus = "行情連線";
                            switch (Status)
                            {
                                case (int)GarviRex.LormeLinConnectionStatus.CONNECT_STATUS_ERROR:
                                    tbQuoteConnectStatus.Foreground = BrushUp;
                                    tbQuoteConnectStatus.ToolTip = sQuoteStatus + "異常";
                                    break;
                                case (int)GarviRex.LormeLinConnectionStatus.CONNECT_STATUS_CONNECTING:
                                    tbQuoteConnectStatus.Foreground = System.Windows.Media.Brushes.Orange;
                                    tbQuoteConnectStatus.ToolTip = sQuoteStatus + "異常";
                                    break;
                                case (int)GarviRex.LormeLinConnectionStatus.CONNECT_STATUS_CONNECTED:
                                    tbQuoteConnectStatus.Foreground = BrushDn;
                                    tbQuoteConnectStatus.ToolTip = sQuoteStatus + "正常";
                                    break;
                            }
                            break;
                        case "Trade":
                            string sTradeStatus = "交易連線";
                            switch (Status)
                            {
                                case (int)TCTradeWrapperAPILib.TCTradeConnectionStatus.CONNECT_STATUS_ERROR:
                                    tbTradeConnectStatus.Foreground = BrushUp;
                                    tbTradeConnectStatus.ToolTip = sTradeStatus + "異常";
                                    break;
                                case (int)TCTradeWrapperAPILib.TCTradeConnectionStatus.CONNECT_STATUS_CONNECTING:
                                    tbTradeConnectStatus.Foreground = System.Windows.Media.Brushes.Orange;
                                    tbTradeConnectStatus.ToolTip = sTradeStatus + "異常";
                                    break;
                                case (int)TCTradeWrapperAPILib.TCTradeConnectionStatus.CONNECT_STATUS_CONNECTED:
                                    tbTradeConnectStatus.Foreground = BrushDn;
                                    tbTradeConnectStatus.ToolTip = sTradeStatus + "正常";
                                    break;
                            }
                            break;
                        case "Message":
                            string sMessageStatus = "訊息連線";
                            switch (Status)
                            {
                                case (int)GarviRex.LormeLinConnectionStatus.CONNECT_STATUS_ERROR:
                                    tbMessageConnectStatus.Foreground = BrushUp;
                                    tbMessageConnectStatus.ToolTip = sMessageStatus + "異常";
                                    break;
                                case (int)GarviRex.LormeLinConnectionStatus.CONNECT_STATUS_CONNECTING:
                                    tbMessageConnectStatus.Foreground = System.Windows.Media.Brushes.Orange;
                                    tbMessageConnectStatus.ToolTip = sMessageStatus + "異常";
                                    break;
                                case (int)GarviRex.LormeLinConnectionStatus.CONNECT_STATUS_CONNECTED:
                                    tbMessageConnectStatus.Foreground = BrushDn;
                                    tbMessageConnectStatus.ToolTip = sMessageStatus + "正常";
                                    break;
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("{0}", ex), Define.LogStatus.ERROR);
                }
            });
        }
        /// <summary>
        /// With no accounts listed, a click opens the login window instead of the empty dropdown.
        /// </summary>
        private void Combobox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //無帳號列表，顯示登入視窗
            if (comboAccount.Items.Count == 0)
            {
                // Handled stops the combo from opening its empty dropdown.
                e.Handled = true;

                string PageTypes = "";
                string chkLayout = Func.GetAppGlobalPermanentData("NewAppManager", "0", false).ToString();
                // Layout setting "1" or "2" asks for pages "3,1"; any other value asks for "3"
                // alone.
                if (chkLayout == "1" || chkLayout == "2")
                {
                    PageTypes = "3,1";
                }
                else
                {
                    PageTypes = "3";
                }
                string strPlist = PageTypes;
                // The window centre is appended as "x,y"; a main window at Left 100, width 800,
                // Top 50, height 700 gives "3 500,400".
                double dLeft = Application.Current.MainWindow.Left + Application.Current.MainWindow.ActualWidth / 2;
                double dTop = Application.Current.MainWindow.Top + Application.Current.MainWindow.ActualHeight / 2;
                strPlist += " " + dLeft.ToString() + "," + dTop.ToString();

                // Sent as a raw packet to "I4_ShowMainWindow" carrying the page list and position
                // built above.
                Func.SendMessage(this, Define.MessageType.RawPacket, strPlist, "I4_ShowMainWindow");
            }
        }
        /// <summary>
        /// Swallowing the wheel and keys means the selection changes only through the dropdown or
        /// through UpdateAccount.
        /// </summary>
        private void combobox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Arrow keys and typing can't change the account either.
        /// </summary>
        private void combobox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
        #endregion
        #region Framework OnMessageEx Event
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            // A new panel asks for the account chosen here, as "BrokerID-Account".
            if (Group as string == "DockTrader_RequestSelectedAccount")
            {
                Func.SendMessage(this, Define.MessageType.RawPacket, strSelectedAccount, "DockTrader_SelectedAccount");
                return;
            }
            // A new order manager (016) has started its data engine: it shows the account chosen here.
            if (Group as string == "OrderManager_ChangeProductType")
            {
                Func.SendMessage(this, Define.MessageType.RawPacket, strSelectedAccount, "OrderManager_ChangeAccount");
                return;
            }
            if (Group as string == "I4_ChangeSymbol")    //從交易介面帶入新商品
            {
                // A null payload is ignored; any other payload is cast with as, so it must be a
                // DataObject.
                if (MsgData == null)
                    return;

                DataObject stSymbol = MsgData as DataObject;
                string symbolType = string.Empty;

                // Contains checks match the prefix anywhere in the symbol; the first match decides
                // among stock, futures and option.
                if (stSymbol.Symbol.Contains("TC.S."))
                {
                    symbolType = "1"; //Stock.
                }
                else if (stSymbol.Symbol.Contains("TC.F."))
                {
                    // A futures symbol ending in ".HOT", such as "TC.F.X.HOT", gives "2"; any
                    // other futures symbol gives "6".
                    if (stSymbol.Symbol.Substring(stSymbol.Symbol.Length - 4) == ".HOT")
                    {
                        symbolType = "2"; //Hot stock..
                    }
                    else
                        symbolType = "6";//期貨海選
                }
                else if (stSymbol.Symbol.Contains("TC.O."))
                {
                    symbolType = "3"; //Option.
                }


                // The type code only decides whether the symbol is published; symbols matching
                // none of the prefixes are dropped.
                if (string.IsNullOrEmpty(symbolType) == false)
                {
                    //send command to change symbol
                    object param = null;
                    // Publishes the full symbol string on "APP_SELECT_SYMBOL" with a zero
                    // parameter and a null reference object.
                    TradeAPI.TopicPublish("APP_SELECT_SYMBOL", 0, stSymbol.Symbol, ref param);
                }
            }
        }
        #endregion
        #region Control Event
        //選擇的帳號改變(使用者下拉改變 & 從TCore收到交易登入成功的消息)
        private void comboAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing the combo on disconnect raises this handler too; the empty list returns
                // here before SelectedItem is read.
                if (comboAccount.Items.Count <= 0)
                    return;

                // The item's Content is the display key written by UpdateAccount, which is also a
                // dict_AcctData key.
                ComboBoxItem item = comboAccount.SelectedItem as ComboBoxItem;

                string strKey = item.Content.ToString();
                // A combo entry whose key is no longer in the rebuilt dictionary leaves the
                // selection state as it was.
                if (dict_AcctData.ContainsKey(strKey) == false)
                    return;

                adiAccountItem acc = dict_AcctData[strKey];
                if (acc != null)
                {
                    // The key is both remembered and persisted, so UpdateAccount reselects it and
                    // it survives a restart.
                    strLastAcctItem = strKey;
                    Func.SetAppCommonProperty("LanneLio.Account", strLastAcctItem, false);

                    text_notLogin.Visibility = Visibility.Collapsed;
                    AccountManager.selectedAccount = acc;
                    // The "BrokerID-Account" format is the same one AccMask uses in position
                    // updates and the one GetPositionData keys start with.
                    AccountManager.strSelectedAccount = acc.BrokerID + "-" + acc.Account;
                    // Both the dock and the order manager receive the new account with a null
                    // sender.
                    Func.SendMessage(null, Define.MessageType.RawPacket, AccountManager.strSelectedAccount, "DockTrader_ChangeAccount");
                    Func.SendMessage(null, Define.MessageType.RawPacket, AccountManager.strSelectedAccount, "OrderManager_ChangeAccount");

                    // The "dc" tag set by UpdateAccount decides whether the combo shows the
                    // disconnected brush and tooltip.
                    string tag = item.Tag as string;
                    if (tag != null && tag == "dc")
                    {
                        comboAccount.Background = BrushAccountDisconnect;
                        comboAccount.ToolTip = "當前交易帳號已斷線";
                    }
                    else
                    {
                        comboAccount.Background = BrushComboAccount_BG;
                        comboAccount.ToolTip = null;
                    }
                }
                else
                {
                    // Clears the shared account and tells the dock with a null payload;
                    // strSelectedAccount keeps its previous value.
                    AccountManager.selectedAccount = null;
                    Func.SendMessage(null, Define.MessageType.RawPacket, null, "DockTrader_ChangeAccount");
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), Define.LogStatus.ERROR);
            }
        }
        #endregion

        #region QuoteAdv Event
        private void TradeAPI_OnInstrumentInfoUpdate()
        {
        }
        /// <summary>
        /// Only connection-status command messages are handled; every other type and code is
        /// ignored.
        /// </summary>
        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == (int)TCoreAPI.eTCCMDMsgType.CMD_MSG_CONNECT_STATUS)
            {
                //連線狀態. CMD_MSG_CONNECT_STATUS
                if (MsgCode == (int)TCoreAPI.eTCCMDMsgID.CONNECT_STATUS_DISCONNECTED)
                {
                    //終端機連線中斷. CONNECT_STATUS_DISCONNECTED
                    WriteLog("CONNECT_STATUS_DISCONNECTED");
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        try
                        {
                            // On a terminal disconnect every static cache and the combo list are
                            // emptied on the UI thread. Because the caches are static, every
                            // instance of this panel loses its data. allAccountSet is cleared as well.
                            selectedAccount = null;
                            comboAccount.Items.Clear();
                            allAccountSet.Clear();
                            dict_AcctData.Clear();
                            dict_MarginData.Clear();
                            list_MarginData.Clear();
                            dict_positionData.Clear();
                        }
                        catch (Exception ex)
                        {
                            WriteLog(string.Format("{0}", ex), Define.LogStatus.ERROR);
                        }
                    });
                }
                else if (MsgCode == (int)TCoreAPI.eTCCMDMsgID.CONNECT_STATUS_CONNECTED)
                {
                    //終端機連線已建立. CONNECT_STATUS_CONNECTED
                    WriteLog("CONNECT_STATUS_CONNECTED");
                    // A connected notice only announces "DockTrader_BeginConnectToTCore"; the
                    // account list is refilled later by account updates.
                    Func.SendMessage(this, Define.MessageType.RawPacket, "", "DockTrader_BeginConnectToTCore");
                }
            }
        }
        /// <summary>
        /// Runs on the API's thread; dataType selects between the two position handlers and the
        /// account rebuild, and any other type is only swallowed.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            try
            {
                switch (dataType)
                {
                    case (int)eTCDataType.ACCOUNT_DATA_TYPE_REALTIME_POSITION:
                        {
                            WriteAccountUpdateLog("ACCOUNT_DATA_TYPE_REALTIME_POSITION", dataType, AccMask, itemCount);
                            // An empty mask, a not-ready count or a missing API ends the handler
                            // before any data is read.
                            if (AccMask == "") { return; };
                            // ERR_DATA_NOT_READY arrives in itemCount rather than as a separate
                            // status, so it must be checked before it is used as a loop bound.
                            if (itemCount == (int)eTCErrorData.ERR_DATA_NOT_READY) { return; };
                            if (TradeAPI == null) { return; };
                            try
                            {
                                for (int i = 0; i < itemCount; i++)
                                {
                                    ADIPosition adiPosition = new ADIPosition();
                                    int iSuccess = TradeAPI.GetAccountData(dataType, i, AccMask, adiPosition);
                                    // Items that fail to load or have a blank symbol are skipped;
                                    // existing entries for symbols no longer reported stay in the
                                    // dictionary.
                                    if (iSuccess == (int)eTCErrorData.TC_SUCCESS && !String.IsNullOrWhiteSpace(adiPosition.Symbol))
                                    {
                                        string strKey = AccMask + "-" + adiPosition.Symbol;
                                        // Net quantity is long minus short; SumLongQty 3,
                                        // SumShortQty 1, AvgPrice 25000 on mask "B1-A1" and symbol
                                        // "S" store "B1-A1-S" = "2@25000".
                                        int liveQty = adiPosition.SumLongQty - adiPosition.SumShortQty;
                                        dict_positionData[strKey] = liveQty.ToString() + "@" + adiPosition.AvgPrice.ToString();
                                    }
                                }
                                // Only updates for the selected account trigger a margin refresh;
                                // updates for other accounts only fill the cache.
                                if (selectedAccount != null && (selectedAccount.BrokerID + "-" + selectedAccount.Account) == AccMask)
                                {
                                    Func.SendMessage(this, Define.MessageType.AccountData, AccMask, "DockTrader_Margin_RefreshData");
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteLog(string.Format("{0}", ex), Define.LogStatus.ERROR);
                            }
                            break;
                        }
                    // Handled exactly like the real-time position case, writing into the same
                    // dictionary, so whichever arrives last wins for a symbol.
                    case (int)eTCDataType.ACCOUNT_DATA_TYPE_POSITION:
                        {
                            WriteAccountUpdateLog("ACCOUNT_DATA_TYPE_POSITION", dataType, AccMask, itemCount);
                            if (AccMask == "") { return; };
                            if (itemCount == (int)eTCErrorData.ERR_DATA_NOT_READY) { return; };
                            if (TradeAPI == null) { return; };
                            try
                            {
                                for (int i = 0; i < itemCount; i++)
                                {
                                    ADIPosition adiPosition = new ADIPosition();
                                    int iSuccess = TradeAPI.GetAccountData(dataType, i, AccMask, adiPosition);
                                    if (iSuccess == (int)eTCErrorData.TC_SUCCESS && !String.IsNullOrWhiteSpace(adiPosition.Symbol))
                                    {
                                        string strKey = AccMask + "-" + adiPosition.Symbol;
                                        int liveQty = adiPosition.SumLongQty - adiPosition.SumShortQty;
                                        dict_positionData[strKey] = liveQty.ToString() + "@" + adiPosition.AvgPrice.ToString();
                                    }
                                }
                                if (selectedAccount != null && (selectedAccount.BrokerID + "-" + selectedAccount.Account) == AccMask)
                                {
                                    Func.SendMessage(this, Define.MessageType.AccountData, AccMask, "DockTrader_Margin_RefreshData");
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteLog(string.Format("{0}", ex), Define.LogStatus.ERROR);
                            }
                            break;
                        }
                    // Account updates come with an empty mask; the account list and the margin
                    // cache are rebuilt together.
                    case (int)eTCDataType.ACCOUNT_DATA_TYPE_ACCOUNT:
                        {
                            WriteAccountUpdateLog("ACCOUNT_UPDATE_22", dataType, AccMask, itemCount);
                            // Must run before UpdateMargin, which checks margin rows against the
                            // "Account-BrokerID" keys this call writes.
                            UpdateAccount(dataType, AccMask, itemCount);
                            // Runs on the API thread while the combo changes from UpdateAccount
                            // are still queued on the dispatcher.
                            UpdateMargin();
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), Define.LogStatus.ERROR);
            }
        }
        /// <summary>
        /// Rebuilds dict_AcctData from a full snapshot, sorts display keys by status, then queues
        /// one dispatcher callback that syncs comboAccount and allAccountSet.
        /// </summary>
        private void UpdateAccount(int dataType, string AccMask, int itemCount)
        {
            // The dictionary is emptied first so accounts missing from the new snapshot disappear;
            // readers on other threads can see it empty while the loop runs.
            dict_AcctData.Clear();
            HashSet<string> connectAccountSet = new HashSet<string>();
            HashSet<string> disconnectAccountSet = new HashSet<string>();
            HashSet<string> deleteAccountSet = new HashSet<string>();

            for (int i = 0; i < itemCount; i++)
            {
                TCTradeWrapperAPILib.ADIAccount adiAccountItem = new TCTradeWrapperAPILib.ADIAccount();
                int iSuccess = TradeAPI.GetAccountData(dataType, i, "", adiAccountItem);
                if (iSuccess == (int)eTCErrorData.TC_SUCCESS)
                {
                    string accPre = GetAccountKeyPrefix(adiAccountItem);
                    // With the prefix off, account "A1" named "N" gives display key "A1(N)"; with
                    // Region "4" the OB text is put in front.
                    string strKey = accPre + adiAccountItem.Account + "(" + adiAccountItem.AccountName + ")";

                    // Only disabled, deleted and normal statuses are sorted; any other status is
                    // still stored but changes nothing in the combo.
                    switch (adiAccountItem.Status)
                    {
                        case (int)eTCAccountStatus.ACCOUNT_STATUS_DISABLED:
                            disconnectAccountSet.Add(strKey);
                            break;
                        case (int)eTCAccountStatus.ACCOUNT_STATUS_DELETED:
                            deleteAccountSet.Add(strKey);
                            break;
                        case (int)eTCAccountStatus.ACCOUNT_STATUS_NORMAL:
                            connectAccountSet.Add(strKey);
                            break;
                        default:
                            break;
                    }

                    //account item, 不用判斷斷線, 或刪除
                    dict_AcctData[strKey] = (TCTradeWrapperAPILib.adiAccountItem)adiAccountItem;

                    //for margin data use with account info
                    string strKeyForMargin = adiAccountItem.Account + "-" + adiAccountItem.BrokerID;
                    // The margin key puts Account before BrokerID, the reverse of
                    // strSelectedAccount and AccMask.
                    dict_AcctData[strKeyForMargin] = (TCTradeWrapperAPILib.adiAccountItem)adiAccountItem;

                    WriteLog($"Account-Key={strKey}, status={adiAccountItem.Status}", Define.LogStatus.DEBUG);
                }
            }

            // These queries are lazy, so they compare against allAccountSet as it stands when the
            // dispatcher callback enumerates them.
            IEnumerable<string> newConnectAccountList = connectAccountSet.Except(allAccountSet);
            IEnumerable<string> disconnectAccountList = disconnectAccountSet.Intersect(allAccountSet);
            IEnumerable<string> deleteAccountList = deleteAccountSet.Intersect(allAccountSet);

            // All combo and allAccountSet changes happen on the UI thread; the three sets built
            // above are owned by this callback from here on.
            this.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    // Only newly seen normal accounts get an item; a disabled account that was
                    // never listed is not added.
                    foreach (var acc in newConnectAccountList)
                    {
                        comboAccount.Items.Add(new ComboBoxItem()
                        {
                            Content = acc,
                        });

                        allAccountSet.Add(acc);
                    }

                    // Items are matched by Content text; a deleted key with no matching item
                    // leaves allAccountSet unchanged.
                    foreach (var acc in deleteAccountList)
                    {
                        ComboBoxItem findItem = null;

                        foreach (ComboBoxItem cbItem in comboAccount.Items)
                        {
                            if (acc == (string)cbItem.Content)
                            {
                                findItem = cbItem;
                                break;
                            }
                        }

                        if (findItem != null)
                        {
                            comboAccount.Items.Remove(findItem);
                            allAccountSet.Remove(acc);
                        }
                    }

                    // Marks matching items "dc"; the combo itself changes colour only when the
                    // marked item is the selected one.
                    foreach (var acc in disconnectAccountList)
                    {
                        foreach (ComboBoxItem cbItem in comboAccount.Items)
                        {
                            if (acc == (string)cbItem.Content)
                            {
                                // The tag is read again by the selection handler when the user
                                // switches to this account.
                                cbItem.Tag = "dc";

                                //disconnect current select item
                                if (cbItem != comboAccount.SelectedItem)
                                {
                                    break;
                                }

                                comboAccount.Background = BrushAccountDisconnect;
                                comboAccount.ToolTip = "當前交易帳號已斷線";
                                break;
                            }
                        }
                    }

                    // Every normal account, not only new ones, clears its "dc" tag, so a
                    // reconnected account loses the disconnected look.
                    foreach (var acc in connectAccountSet)
                    {
                        foreach (ComboBoxItem cbItem in comboAccount.Items)
                        {
                            if (acc == (string)cbItem.Content)
                            {
                                cbItem.Tag = null;

                                //reconnect current select item
                                if (cbItem != comboAccount.SelectedItem)
                                {
                                    break;
                                }

                                comboAccount.Background = BrushComboAccount_BG;
                                comboAccount.ToolTip = null;
                                break;
                            }
                        }
                    }

                    // Reselects the remembered key if present, otherwise the first item; for items
                    // "A1(N)" and "A2(M)" with remembered "A2(M)", index 1 is chosen.
                    if (comboAccount.Items.Count > 0)
                    {
                        int iSelectIndex = 0;
                        // An empty remembered key falls straight through to index 0.
                        if (String.IsNullOrWhiteSpace(strLastAcctItem) == false)
                        {
                            foreach (ComboBoxItem cbItem in comboAccount.Items)
                            {
                                if (strLastAcctItem == (string)cbItem.Content)
                                {
                                    iSelectIndex = comboAccount.Items.IndexOf(cbItem);
                                    break;
                                }
                            }
                        }
                        // IndexOf returns -1 for a missing item, so the range check falls back to
                        // the first item.
                        if (iSelectIndex < 0 || iSelectIndex >= comboAccount.Items.Count)
                        {
                            iSelectIndex = 0;
                        }
                        // WPF raises SelectionChanged only when the index actually changes, so
                        // re-setting the same index does not re-broadcast the account.
                        comboAccount.SelectedIndex = iSelectIndex;
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("{0}", ex), Define.LogStatus.ERROR);
                }
            });
        }
        /// <summary>
        /// Title, type, mask and count form the dedup key, so a repeat of the same update writes no
        /// log line; the set only grows.
        /// </summary>
        private void WriteAccountUpdateLog(string title, int dataType, string AccMask, int itemCount)
        {
            string strCombine = String.Format("{0}-{1}-{2}-{3}", title, dataType, AccMask, itemCount);
            if (accountInfoSet.Contains(strCombine) == false)
            {
                accountInfoSet.Add(strCombine);
                WriteLog(string.Format("{0} itemCount={1}, AccMask={2}", title, itemCount, AccMask), Define.LogStatus.DEBUG);
            }
        }
        /// <summary>
        /// Drops margin rows whose account is no longer in dict_AcctData, keeping the dictionary
        /// and list in step.
        /// </summary>
        private void UpdateMargin()
        {
            // 將已經斷線或不存在的帳號，把Margin資料清除
            foreach (var margin in list_MarginData.ToList())
            {
                // The loop walks a ToList copy because removing from list_MarginData while
                // enumerating it directly would throw.
                if (dict_AcctData.ContainsKey(margin.Account + "-" + margin.BrokerID) == false)
                {
                    string strBrokerID = margin.BrokerID;
                    string strAccount = margin.Account;
                    string strOBType = margin.OBType;
                    string strCurrency = margin.CurrencyToClient;

                    // Rebuilds the dictionary key from the row itself, e.g. "B1-A1-X-USD", so the
                    // matching entry is removed with the list row.
                    string strKey = strBrokerID + "-" + strAccount + "-" + strOBType + "-" + strCurrency;
                    dict_MarginData.Remove(strKey);
                    list_MarginData.Remove(margin);
                }
            }
        }
        /// <summary>
        /// Returns the resource text for Region "2", "4" or "6" when the option is on; any other
        /// Region, or the option off, gives no prefix.
        /// </summary>
        private string GetAccountKeyPrefix(ADIAccount account)
        {
            if (IsEnableAccountOBType)
            {
                switch (account.GetStringItem("Region"))
                {
                    case "2":
                        return m_sInnerText;
                    case "4":
                        return m_sOBText;
                    case "6":
                        return m_sBothText;
                    default:
                        break;
                }
            }

            return "";
        }
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }
        /// <summary>
        /// Sends the current "BrokerID-Account", which is empty before any selection.
        /// </summary>
        private void BtnComsList_Click(object sender, RoutedEventArgs e)
        {
            Func.SendMessage(null, Define.MessageType.RawPacket, strSelectedAccount, "DockTrader_ComsList_ShowHide");
        }
        #endregion
        /// <summary>
        /// Keys use the "BrokerID-Account-OBType-Currency" format; a missing key returns "" rather
        /// than throwing.
        /// </summary>
        public static string GetMarginData(string strKey)
        {
            if (dict_MarginData.ContainsKey(strKey))
            {
                return dict_MarginData[strKey].ExcessEquity;
            }
            return "";
        }
        /// <summary>
        /// Keys are "BrokerID-Account-Symbol" and values "netQty@avgPrice", as written by the
        /// position handlers; a missing key returns "".
        /// </summary>
        public static string GetPositionData(string strKey)
        {
            if (dict_positionData.ContainsKey(strKey))
            {
                return dict_positionData[strKey];
            }
            return "";
        }

        /// <summary>
        /// CallerMemberName fills in the calling method, so a call from UpdateAccount logs as
        /// "[hash] UpdateAccount() message".
        /// </summary>
        public void WriteLog(string msg = "", Define.LogStatus status = Define.LogStatus.DEBUG,
            [CallerMemberName] string caller = "")
        {
            Func.SystemLogger(status, this, $"[{m_hashCode}] {caller}() {msg}");
        }
    }
}
