/*
 * Hosts five order-entry boxes in TabCtrl_OrderBox and named batch-order lists in
 * TabCtrl_OrderDataList, and sends their orders. The constructor creates one OrderBoxData per box,
 * registers framework messages and starts the quote and trade connection threads. Quote
 * classification updates rebuild the group maps and the SymbolGroup tree that the boxes' combos
 * reset from, and every quote tick goes to all five boxes. Account updates refill m_dicAccount,
 * rebuild the list tabs from BatchOrderData.ini and push the chosen account into each box. Quote
 * subscriptions are counted per symbol and dropped or restored as the dock layout hides, shows,
 * moves or removes the control.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using I4Framework;
using TCoreAPI;
using TWAccountSelector;
using TWTradeController;

namespace TWBatchOrderBox
{
    public partial class MainControl : UserControl
    {
        /// <summary>
        /// Quote connection, assigned on the worker thread started by the constructor, so it can
        /// still be null when Loaded fires; DoSubSymbol and DoUnSubSymbol return without recording
        /// anything while it is null.
        /// </summary>
        public GarviRex.LormeLinAPIEx QuoteAPI;
        /// <summary>
        /// Trade connection used for account data and for NewOrder2; it is created inside a
        /// Dispatcher.Invoke, so its construction and handler wiring happen on the UI thread.
        /// </summary>
        public TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI;

        #region 缩小减慢启动时间

        /// <summary>
        /// Holds the value Quote.Connect returns; -1 until InitializeQuoteAPI has run.
        /// </summary>
        private int nConnectQuoteAPI = -1;

        /// <summary>
        /// Holds the value TradeAPI.Connect returns; -1 until the dispatched block in
        /// InitializeTradeAPI has run.
        /// </summary>
        private int nConnectTradeAPI = -1;

        /// <summary>
        /// Follows the quote connection: QuoteAPI_OnCommandMsg sets it on WM_Connected and clears
        /// it on WM_Disconnect.
        /// </summary>
        private bool bCommandQuoteAPI = false;

        /// <summary>
        /// Follows the trade connection: TradeAPI_OnCommandMsg sets it on WM_Connected and clears
        /// it on WM_Disconnect.
        /// </summary>
        private bool nCommandTradeAPI = false;

        /// <summary>
        /// Set on the first classification update. UserControl_Loaded checks it to rerun the
        /// classification walk once the Tag keys exist, because an update that came before the
        /// first Loaded found no keys in dict_Classification and built no groups.
        /// </summary>
        private bool bRecievedClassify = false;

        /// <summary>
        /// Keys are the top-level classification codes read from this control's Tag. The
        /// classification walk descends only into top-level items whose code is a key, and it
        /// overwrites the value with that item's display name, so after an update each code maps to
        /// its name.
        /// </summary>
        public Dictionary<string, string> dict_Classification = new Dictionary<string, string>();

        private List<string> list_Classifications = new List<string>();

        /// <summary>
        /// Group paths in discovery order, one entry per contract found, so a group with three
        /// contracts appears three times; LoadGroupList feeds every entry to AddGroupList, which
        /// absorbs repeats by reusing existing tree nodes.
        /// </summary>
        private List<string> list_Group = new List<string>();

        /// <summary>
        /// Root of the group tree behind the boxes' combos; null until the first LoadGroupList
        /// creates it, after which later builds call ClearData on the same object instead of
        /// replacing it.
        /// </summary>
        public SymbolGroup BaseGroup = null;

        /// <summary>
        /// Group path to its contract symbols, in the order GetSymbolClassifications listed them;
        /// cleared at the start of every classification walk.
        /// </summary>
        public Dictionary<string, List<string>> dict_GroupToSymbol = new Dictionary<string, List<string>>();

        /// <summary>
        /// Reverse map from contract symbol to group path; DockTrader_ChangeSymbolOPT2 ignores any
        /// symbol whose first line is not a key here.
        /// </summary>
        public Dictionary<string, string> dict_SymbolToGroup = new Dictionary<string, string>();

        /// <summary>
        /// Accounts keyed as BrokerID + "-" + Account, e.g. broker "B1" with account "77" gives
        /// "B1-77". The account update clears and refills it, and order placement rebuilds the same
        /// key from the order's BrokerID and AccountID to fetch the server key item, so an order
        /// for an account not in the map throws KeyNotFoundException and lands in the placement's
        /// catch.
        /// </summary>
        public ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount> m_dicAccount = new ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount>();

        #endregion

        #region 帳號相關

        /// <summary>
        /// Last account mask received from a dock account message or from the account selector.
        /// </summary>
        private string strDockAccount = "";

        /// <summary>
        /// When true, DockTrader_SelectedAccount and DockTrader_ChangeAccount leave the account
        /// selector alone; the lock image toggles it and disables the selector to match.
        /// </summary>
        public bool acclock = false;

        /// <summary>
        /// Account object whose Account and BrokerName fill the confirmation window; set from
        /// m_dicAccount on a known mask and set to null when the selector reports an unknown or
        /// empty one.
        /// </summary>
        private TCTradeWrapperAPILib.ADIAccount selectedAccount;

        #endregion

        #region Widget與Layout

        /// <summary>
        /// Name of the dock layout hosting this control; messages carrying a layout name (StrParam,
        /// Visible, Invisible, popup begin and end) are ignored unless it matches. It is filled
        /// from the parent chain's Tag, from a DockTrader_SetLayoutName reply or during a layout
        /// change.
        /// </summary>
        private string m_sMyLayoutName = "";

        /// <summary>
        /// Layouts currently reported visible, stored name to name as a set; Visible adds,
        /// Invisible removes, and the subscription decisions in Loaded and doStatus check whether
        /// m_sMyLayoutName is present.
        /// </summary>
        private Dictionary<string, string> dictVisibleLayout = new Dictionary<string, string>();

        #endregion

        /// <summary>
        /// Account-bearing data shared with all five boxes through SyncAccount; its Account string
        /// is what the dock account messages compare against.
        /// </summary>
        private OrderBoxData orderData;
        /// <summary>
        /// One data object per box, each handed to its own box by SetMainControl in the
        /// constructor.
        /// </summary>
        public OrderBoxData orderDataFut;
        public OrderBoxData orderDataFut2;
        public OrderBoxData orderDataFutOB;
        public OrderBoxData orderDataOpt;
        public OrderBoxData orderDataOpt2;

        /// <summary>
        /// True only when the EnableAccountOBType setting is "1".
        /// </summary>
        private bool bShowRegion = false;

        #region 宣告
        /// <summary>
        /// False until the first Loaded has parsed the Tag; later Loaded events take the
        /// resubscribe branch instead.
        /// </summary>
        private bool isLoaded = false;

        /// <summary>
        /// True from Loaded until Unloaded; Visible and Invisible queue a status change only while
        /// it is true.
        /// </summary>
        private bool isLoaded2 = false;
        #endregion

        /// <summary>
        /// Headers of the batch-order list tabs; it blocks duplicate names on add and rename, and
        /// SaveTabName joins it into the persisted tab list.
        /// </summary>
        private List<string> list_tabHeaders = new List<string>();

        /// <summary>
        /// First ';'-separated part of the Tag; the next two fields take the second and third
        /// parts.
        /// </summary>
        public string strFutureKey = "";

        public string strOptionKey = "";

        public string strFuture2Key = "";

        #region 重開訂閱

        /// <summary>
        /// True between DockTrader_PopupLayoutBegin and DockTrader_PopupLayoutEnd for this layout;
        /// while set, Unloaded keeps the subscriptions and a later Loaded does not resubscribe.
        /// </summary>
        private bool IsPopup = false;

        /// <summary>
        /// Set by DockTrader_LayoutChanging and cleared by the next Loaded; while set, Unloaded
        /// keeps the subscriptions and marks m_nDockLayoutChanging.
        /// </summary>
        private bool IsDockLayoutChanging = false;

        /// <summary>
        /// 1 when the control was unloaded during a layout change; the next Loaded skips
        /// resubscribing because the subscriptions were never dropped, then resets it to 0.
        /// </summary>
        private int m_nDockLayoutChanging = 0;

        /// <summary>
        /// Layout name carried by the latest DockTrader_Visible message.
        /// </summary>
        private string m_strVisibleLayout;

        /// <summary>
        /// Created with this control passed in and started on the first Visible or Invisible status
        /// for this layout; later status changes call Resume on the same instance instead of
        /// creating another.
        /// </summary>
        private Widget_VisibleStatus widget_VisibleStatus;

        #endregion

        #region SymbolButton

        /// <summary>
        /// Set when SyncGridOrderData pushes a grid row's account into the selector.
        /// </summary>
        private bool m_bIsOrderSelect = false;

        /// <summary>
        /// Symbol to a ';'-separated status string; the confirmation window reads part 0 as a time
        /// and part 1 as a status code, where "0" shows no session label, "10" or "11" the
        /// after-hours label and anything else the regular label.
        /// </summary>
        public Dictionary<string, string> SymboltoQuoteStatus = new Dictionary<string, string>();

        /// <summary>
        /// Symbol to ';'-separated trading sessions, each "start~end"; the confirmation window
        /// takes the end of session 0 for the regular label and the end of session 1 for the
        /// after-hours label.
        /// </summary>
        public Dictionary<string, string> SymboltoTradeTime = new Dictionary<string, string>();

        /// <summary>
        /// Subscription count per symbol; DoSubSymbol and DoUnSubSymbol change it under a lock on
        /// this dictionary, and every visibility or load change resubscribes or unsubscribes
        /// exactly its keys.
        /// </summary>
        public Dictionary<string, int> dict_QuoteSymbolData = new Dictionary<string, int>();

        /// <summary>
        /// Last mask the account selector reported; the account update reapplies it after
        /// m_dicAccount is rebuilt so the boxes keep the chosen account.
        /// </summary>
        private string m_strFilterAccMask = "";

        /// <summary>
        /// True once Loaded has finished and false again after Unloaded.
        /// </summary>
        private bool m_bIsLoadedOver = false;
        #endregion

        /// <summary>
        /// Button font size from the ButtonFontSize property, default 24, passed to each
        /// confirmation window.
        /// </summary>
        private double dbBtnFontsize = 20;

        private string strTabList = "";

        /// <summary>
        /// "1" shows the delete-all and second submit-all buttons; any other value hides them.
        /// </summary>
        private string strEnableAutoTest = "";

        /// <summary>
        /// Pending "Visible" and "InVisible" statuses; doStatus drains it and acts on the last one
        /// only, so a quick show-hide-show sequence collapses into one change.
        /// </summary>
        private ConcurrentQueue<string> WidgetVisibleStatusQueue = new ConcurrentQueue<string>();

        /// <summary>
        /// Whether subscriptions are currently held because the layout is shown; it starts true, so
        /// only a status that differs from the current state reaches Widget_Visible or
        /// Widget_InVisible.
        /// </summary>
        private bool m_bVisibleStatus = true;

        /// <summary>
        /// Path of BatchOrderData.ini under the user root, set by LoadOrderDataFile; every tab
        /// section read or write uses it.
        /// </summary>
        public string strOrderDataFilePath = "";

        #region DLL

        /// <summary>
        /// Win32 ini helpers. This one replaces a whole section with a list of key=value entries
        /// separated by NUL characters.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileSection", SetLastError = true)]

        public static extern UInt32 WritePrivateProfileSection(string section, string lpString, string filePath);

        /// <summary>
        /// Copies a whole section into an unmanaged buffer and returns the character count, not
        /// counting the final NUL.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileSection", SetLastError = true)]

        public static extern UInt32 GetPrivateProfileSection(string section, IntPtr retVal, UInt32 size, string filePath);

        /// <summary>
        /// Writes one key; AddTabitem and LoadOrderDataFile use it to create a tab's section with
        /// count=0.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Two overloads of the same export, one filling a StringBuilder and one a byte array.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        public static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]

        public static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, byte[] lpReturnedString, uint nSize, string lpFileName);

        /// <summary>
        /// Reads an integer key, returning nDefault when it is absent.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileInt")]

        public static extern int GetPrivateProfileInt(string lpAppName, string lpKeyName, int nDefault, string lpFileName);

        #endregion

        /// <summary>
        /// Reads font settings, creates the data objects, wires the add-tab button and the lock
        /// image, registers for framework messages, asks the dock for its selected account and
        /// starts the connection threads; the quote and trade objects may not exist yet when the
        /// constructor returns.
        /// </summary>
        public MainControl()
        {
            InitializeComponent();

            // Default 13. When EnableFontSize is "1", FontSize "1", "2" or "3" picks the Small,
            // Medium or Large property (defaults 11, 13, 15); any other value keeps 13, and a
            // property that does not parse leaves size at 0 because TryParse writes 0 on failure.
            double size = 13;//win7
            if (Func.GetAppGlobalPermanentData("EnableFontSize", "1", false).ToString() == "1")
            {
                string s = Func.GetAppGlobalPermanentData("FontSize", "2", false).ToString();
                if (s == "1")
                {
                    double.TryParse((Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11")).ToString(), out size);//win10
                }
                else if (s == "2")
                {
                    double.TryParse((Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13")).ToString(), out size);//win10
                }
                else if (s == "3")
                {
                    double.TryParse((Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15")).ToString(), out size);//win10
                }
                // Only assigned when the setting is enabled; otherwise the inherited font size
                // stays, and the lines below copy whichever value is in effect.
                this.FontSize = size;
            }
            // Buttons, tab controls and the selector take the control's size explicitly so they
            // follow the setting above.
            btnSubmit.FontSize = this.FontSize;
            btnAddOrder.FontSize = this.FontSize;
            btnModifyOrder.FontSize = this.FontSize;
            btnSubmitAll.FontSize = this.FontSize;
            btnSubmitSelected.FontSize = this.FontSize;
            TabCtrl_OrderBox.FontSize = this.FontSize;
            TabCtrl_OrderDataList.FontSize = this.FontSize;
            AccountSelector.FontSize = this.FontSize;

            // A non-numeric value leaves dbBtnFontsize at 0 for the same TryParse reason.
            double.TryParse((Func.GetAppCommonProperty("ButtonFontSize", "24")).ToString(), out dbBtnFontsize);

            // Starts with the unlocked image, matching acclock's initial false.
            accLockImage.Style = Func.GetResource("UnLockImageStyle", "") as Style;

            this.orderData = new OrderBoxData();
            // No account yet: the dock account messages compare against it before the selector reports one.
            this.orderData.Account = "";
            // Each box gets its own data object; only orderData carries the account and is shared
            // through SyncAccount.
            this.orderDataFut = new OrderBoxData();
            this.orderDataFut2 = new OrderBoxData();
            this.orderDataFutOB = new OrderBoxData();
            this.orderDataOpt = new OrderBoxData();
            this.orderDataOpt2 = new OrderBoxData();

            #region Tabitem 新增刪除

            // ApplyTemplate builds the add tab's template now so FindName can locate AddButton;
            // before the template is applied FindName returns null and the Click hookup below
            // would throw.
            OrderDataList_add.ApplyTemplate();

            (OrderDataList_add.Template.FindName("AddButton", OrderDataList_add) as Button).Click += (sender, e) =>
            {
                // Asks for a new list name; nothing happens when the dialog is cancelled.
                AddTabWindow AddWin = new AddTabWindow();
                if (AddWin.ShowDialog() == true)
                {
                    // FirstOrDefault returns null when no header equals the entered name, so the
                    // tab is added only for a name not already used; a duplicate shows the warning
                    // dialog instead.
                    if (string.IsNullOrEmpty(list_tabHeaders.FirstOrDefault(x => x == AddWin.sTabName)))
                    {
                        // AddTabitem defaults bNew to true, so a new empty section is written for
                        // the name, and SaveTabName then persists the updated name list.
                        AddTabitem(AddWin.sTabName, m_dicAccount);
                        SaveTabName();
                    }
                    else
                    {
                        DialogWindow dlg = new DialogWindow();
                        dlg.Owner = Window.GetWindow(this);
                        dlg.txtBlock1.Text = Func.GetResource("TWBatchOrderBox.Warning.k03", "不可新增")?.ToString();
                        dlg.btn_no.Visibility = Visibility.Hidden;
                        dlg.Topmost = true;
                        dlg.ShowDialog();
                    }
                }
            };
            #endregion
            // Loaded and Unloaded can fire more than once as the dock moves the control; the
            // handlers use isLoaded, IsPopup and the layout-change flags to tell a first load, a
            // move and a removal apart.
            this.Loaded += UserControl_Loaded;
            this.Unloaded += UserControl_UnLoaded;

            accLockImage.MouseDown += AccImg_MouseLeftButtonDown;

            if (Func.GetAppGlobalPermanentData("EnableAccountOBType", "", false).ToString() == "1")
            {
                bShowRegion = true;
            }
            else
            {
                bShowRegion = false;
            }

            // Each name registered here has a case in OnFrameworkMessageEx.
            Func.RegisterMessage(this, "I4_ChangeSymbol", false);

            // DockTrader_SelectedAccount unregisters itself on its first delivery, so it acts as a
            // one-time reply to the request broadcast below.
            Func.RegisterMessage(this, "DockTrader_SelectedAccount", false);

            Func.RegisterMessage(this, "DockTrader_ChangeAccount", false);

            Func.RegisterMessage(this, "DockTrader_Visible", false);

            Func.RegisterMessage(this, "DockTrader_Invisible", false);

            Func.RegisterMessage(this, "DockTrader_SetLayoutName", false);

            Func.RegisterMessage(this, "DockTrader_PopupLayoutBegin", false);

            Func.RegisterMessage(this, "DockTrader_PopupLayoutEnd", false);

            Func.RegisterMessage(this, "DockTrader_LayoutChanging", false);

            Func.RegisterMessage(this, "DockTrader_ChangeSymbolOPT2", false);

            // Requests the dock's current account; the answer comes back as
            // DockTrader_SelectedAccount.
            Func.SendMessage(this, Define.MessageType.BroadCast, null, "DockTrader_RequestSelectedAccount");

            // SetMainControl gives each box this control and its own data object; SetFontsize
            // passes the chosen font size.
            this.FutOrderBox.SetMainControl(this, this.orderDataFut);
            this.FutOBOrderBox.SetMainControl(this, this.orderDataFutOB);
            this.OptOrderBox.SetMainControl(this, this.orderDataOpt);
            this.Fut2OrderBox.SetMainControl(this, this.orderDataFut2);
            this.Opt2OrderBox.SetMainControl(this, this.orderDataOpt2);
            this.FutOrderBox.SetFontsize(this.FontSize);
            this.FutOBOrderBox.SetFontsize(this.FontSize);
            this.OptOrderBox.SetFontsize(this.FontSize);
            this.Fut2OrderBox.SetFontsize(this.FontSize);
            this.Opt2OrderBox.SetFontsize(this.FontSize);
            strEnableAutoTest = (Func.GetAppCommonProperty("TWBatchOrderBox.EnableAutoTest", "")).ToString();
            if (strEnableAutoTest == "1")
            {
                btnDeleteAll.Visibility = Visibility.Visible;
                btnSubmitAll2.Visibility = Visibility.Visible;
            }
            else
            {
                btnDeleteAll.Visibility = Visibility.Hidden;
                btnSubmitAll2.Visibility = Visibility.Hidden;
            }
            // The connections are built off the constructor thread. The trade thread hands its
            // work straight back to the UI thread through Dispatcher.Invoke, which waits until the
            // UI thread is free, so that block runs after the constructor returns.
            if (TradeAPI == null)
            {
                new Thread(InitializeTradeAPI).Start();
            }
            if (QuoteAPI == null)
            {
                // The quote connection is built and assigned on the worker thread itself.
                new Thread(InitializeQuoteAPI).Start();
            }
        }

        /// <summary>
        /// 建立交易連線: created on the UI thread, so its events arrive there as a COM client's do.
        /// </summary>
        private void InitializeTradeAPI()
        {
            Dispatcher.Invoke(() =>
            {
                // Handlers are attached before Connect so connect and account events raised during
                // or right after it are not lost.
                TradeAPI = new TCTradeWrapperAPILib.CTCTradeAPIEx();
                TradeAPI.OnCommandMsg += TradeAPI_OnCommandMsg;
                TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                // Connect takes the app's system name setting and the decrypted service key; its
                // result is only stored.
                nConnectTradeAPI = TradeAPI.Connect(".", Func.GetAppGlobalPermanentData("TCSystemName", ""), Util.RSADecrypt(Prop.AppServiceKey), 0);
            });
        }

        /// <summary>
        /// 建立報價連線
        /// </summary>
        private void InitializeQuoteAPI()
        {
            // Same order as the trade side: handlers first, then Quote.Connect.
            QuoteAPI = new GarviRex.LormeLinAPIEx();
            QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
            QuoteAPI.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
            nConnectQuoteAPI = Quote.Connect(QuoteAPI);
        }

        #region Widget Event

        /// <summary>
        /// Runs each time WPF loads the control. The first time it splits the Tag, seeds the
        /// classification keys and subscribes if the layout is already visible; later times
        /// resubscribe unless the unload was a popup or a layout change. Both paths then clear the
        /// layout-change flags and try to learn the layout name.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[" + this.GetHashCode().ToString() + "]" + "[UserControl1_Loaded]");
            isLoaded2 = true;
            if (isLoaded == false)
            {
                // The Tag must hold at least three ';'-separated parts, e.g. "A;B;C" gives futures
                // key "A", option key "B" and second futures key "C"; fewer parts throw
                // IndexOutOfRangeException here. Every part, including any beyond three, becomes a
                // classification key mapped to itself.
                string[] tags = this.Tag.ToString().Split(';');
                this.strFutureKey = tags[0];
                this.strOptionKey = tags[1];
                this.strFuture2Key = tags[2];
                foreach (string tag in tags)
                {
                    dict_Classification[tag] = tag;
                }
                // A classification update that arrived before this point found an empty
                // dict_Classification, so the walk is rerun now that the keys exist.
                if (bRecievedClassify == true)
                {
                    QuoteAPI_OnSymbolClassificationsUpdate();
                }
                isLoaded = true;

                // isLoaded2 was just set, so this subscribes exactly when the layout is already in
                // the visible set.
                if (isLoaded2 && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                {
                    foreach (string key in dict_QuoteSymbolData.Keys)
                    {
                        // Re-issues the subscription for every counted symbol; the counts
                        // themselves do not change.
                        Quote.SubSymbol(QuoteAPI, 1, key);
                    }
                }
            }
            else
            {
                // A later load resubscribes only when the control is not in a popup, its layout is
                // visible, and the previous unload was not during a layout change, which kept the
                // subscriptions.
                if (IsPopup == false
                    && dictVisibleLayout.ContainsKey(m_sMyLayoutName)
                    && m_nDockLayoutChanging != 1)
                {
                    foreach (string key in dict_QuoteSymbolData.Keys)
                    {
                        Quote.SubSymbol(QuoteAPI, 1, key);
                    }
                }
            }

            // A layout change ends at the first Loaded after it.
            isLoaded = true;
            m_nDockLayoutChanging = 0;
            IsDockLayoutChanging = false;

            // The layout name is read from the parent chain: Parent as Grid, its Parent as
            // Control, that control's Tag as Grid, and that Grid's Tag as string. Any break in the
            // chain leaves the name empty.
            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
            {
                try
                {
                    if ((this.Parent as Grid) != null)
                    {
                        var parent = ((this.Parent as Grid).Parent as Control)?.Tag as Grid;
                        if (parent != null)
                        {
                            string data = parent.Tag as string;
                            if (data != null)
                            {
                                m_sMyLayoutName = data;
                            }
                        }
                    }
                }
                catch
                {
                    // ignored
                }
                // Still unnamed: the broadcast asks the dock for the name, which returns as
                // DockTrader_SetLayoutName carrying "name,hashcode".
                if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                {
                    Func.SendMessage(this, Define.MessageType.BroadCast, null, "DockTrader_GetLayoutName");
                }
            }

            m_bIsLoadedOver = true;
        }

        /// <summary>
        /// TradeAPI Command
        /// </summary>
        /// <param name="MsgType"></param>
        /// <param name="MsgCode"></param>
        /// <param name="MsgString"></param>
        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Only work messages matter; WM_Connected and WM_Disconnect update nCommandTradeAPI
            // and every other code is ignored. Exceptions are logged, not rethrown.
            try
            {
                if (MsgType == (int)TCTradeWrapperAPILib.AdiCMDMsg.ADI_WorkMsg)
                {
                    switch (MsgCode)
                    {
                        case (int)ADI_WorkMsgDef.WM_Connected:
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[BatchOrderBox] TC Connected");
                            nCommandTradeAPI = true;
                            break;
                        case (int)ADI_WorkMsgDef.WM_Disconnect:
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[BatchOrderBox] TC Disconnected");
                            nCommandTradeAPI = false;
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, exception.Message + System.Environment.NewLine + exception.StackTrace);
            }
        }

        /// <summary>
        /// TradeAPI
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="AccMask"></param>
        /// <param name="itemCount"></param>
        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            // On an account-list notification, rebuilds m_dicAccount from itemCount entries,
            // rebuilds the order-list tabs on the UI thread, then reapplies the last selected mask
            // to the five boxes. Other dataType values are ignored.
            try
            {
                if (dataType == (int)TCTradeWrapperAPILib.AdiGetData.ADI_GetAccount)
                {
                    try
                    {
                        // The map is emptied first so accounts no longer reported disappear;
                        // readers on other threads can see it empty or partly filled until the
                        // loop finishes.
                        m_dicAccount.Clear();
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TWBatchOrderBox][TradeAPI_OnAccountUpdate] itemCount=" + itemCount);

                        for (int i = 0; i < itemCount; i++)
                        {
                            TCTradeWrapperAPILib.ADIAccount tempAccount = new TCTradeWrapperAPILib.ADIAccount();
                            // Entries for which GetAccountData does not return 1 are skipped and
                            // so are absent from the map.
                            int ret = TradeAPI.GetAccountData(dataType, i, "", tempAccount);
                            if (ret == 1)
                            {
                                m_dicAccount[tempAccount.BrokerID + "-" + tempAccount.Account] = tempAccount;
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TWBatchOrderBox][TradeAPI_OnAccountUpdate] account = " + tempAccount.Account);
                            }
                        }
                        // Tab items belong to the UI thread, so the rebuild is marshalled there;
                        // Invoke waits for it, so the tabs exist, built with the new accounts,
                        // before the sync below.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            LoadOrderDataFile();
                        });
                        // Reapplies the last selector mask; if that account is no longer present,
                        // orderData keeps its previous values and the boxes are not resynced.
                        if (!string.IsNullOrEmpty(this.m_strFilterAccMask)
                            && this.m_dicAccount.ContainsKey(this.m_strFilterAccMask))
                        {
                            TCTradeWrapperAPILib.ADIAccount selectAccount = this.m_dicAccount[this.m_strFilterAccMask];
                            if (selectAccount != null)
                            {
                                this.selectedAccount = selectAccount;
                                this.orderData.Account = selectAccount.BrokerID + "-" + selectAccount.Account;
                                this.orderData.AccountID = this.selectedAccount.Account;
                                this.orderData.AccountName = this.selectedAccount.AccountName;
                                this.orderData.BrokerID = this.selectedAccount.BrokerID;
                            }
                            this.FutOrderBox.SyncAccount(this.orderData);
                            this.FutOBOrderBox.SyncAccount(this.orderData);
                            this.OptOrderBox.SyncAccount(this.orderData);
                            this.Fut2OrderBox.SyncAccount(this.orderData);
                            this.Opt2OrderBox.SyncAccount(this.orderData);
                        }
                    }
                    catch (Exception loadExp)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, loadExp.Message + System.Environment.NewLine + loadExp.StackTrace);
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, exception.Message + System.Environment.NewLine + exception.StackTrace);
            }
        }

        /// <summary>
        /// QuoteAPI Command
        /// </summary>
        /// <param name="MsgType"></param>
        /// <param name="MsgCode"></param>
        /// <param name="MsgString"></param>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Same pattern as the trade side, updating bCommandQuoteAPI.
            try
            {
                if (MsgType == (int)GarviRex.AdiCMDMsg.ADI_WorkMsg)
                {
                    switch (MsgCode)
                    {
                        case (int)ADI_WorkMsgDef.WM_Connected:
                            bCommandQuoteAPI = true;
                            break;
                        case (int)ADI_WorkMsgDef.WM_Disconnect:
                            bCommandQuoteAPI = false;
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, exception.Message + System.Environment.NewLine + exception.StackTrace);
            }
        }

        #endregion

        /// <summary>
        /// Walks the quote API's classification tree and rebuilds the group maps, then the combo
        /// tree. Each GetSymbolClassifications call takes up to five path parts and returns
        /// '|'-separated "code,name" items. Futures codes starting "TC.F." are collected at depth 3
        /// or 4 and option codes starting "TC.O." at depth 5 or 6, under paths using display names
        /// for the first three levels and codes below. Every item must contain a comma: one
        /// without, including the single empty item an empty result splits into, throws out before
        /// LoadGroupList runs.
        /// </summary>
        public void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            #region 顯示OrderBox下拉式選單

            bRecievedClassify = true;
            string[] arrSymbolClassificationResult;
            string[] arrSymbolClassificationItem;
            string[] arr1Str;
            string[] arr2Str;
            string[] arr3Str;
            string[] arr4Str;
            string[] arr5Str;
            string[] arr6Str;

            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnSymbolClassificationsUpdate]");
            // The three collections are emptied so each update replaces, not extends, the previous
            // result.
            dict_GroupToSymbol.Clear();
            dict_SymbolToGroup.Clear();
            list_Group.Clear();
            arrSymbolClassificationResult = QuoteAPI.GetSymbolClassifications("", "", "", "", "").Split('|');
            foreach (string strResult in arrSymbolClassificationResult)
            {
                arrSymbolClassificationItem = strResult.Split(',');

                // Only top-level classifications named in the Tag are walked.
                if (dict_Classification.ContainsKey(arrSymbolClassificationItem[0]))
                {
                    dict_Classification[arrSymbolClassificationItem[0]] = arrSymbolClassificationItem[1];

                    foreach (string Result1 in QuoteAPI.GetSymbolClassifications(arrSymbolClassificationItem[0], "", "", "", "").Split('|'))
                    {
                        arr1Str = Result1.Split(',');
                        foreach (string Result2 in QuoteAPI.GetSymbolClassifications(arrSymbolClassificationItem[0], arr1Str[0], "", "", "").Split('|'))
                        {
                            arr2Str = Result2.Split(',');

                            // HOT and HOT2 second-level items are skipped entirely.
                            if (arr2Str[0] == "HOT" || arr2Str[0] == "HOT2")
                                continue;

                            foreach (string Result3 in QuoteAPI.GetSymbolClassifications(arrSymbolClassificationItem[0], arr1Str[0], arr2Str[0], "", "").Split('|'))
                            {
                                arr3Str = Result3.Split(',');

                                // A depth-3 futures contract ends the descent; e.g. top name "T",
                                // level-1 name "A" and level-2 name "B" put it under group
                                // "T.A.B".
                                if (arr3Str[0].StartsWith("TC.F."))
                                {
                                    string strGroup = arrSymbolClassificationItem[1] + "." + arr1Str[1] + "." + arr2Str[1];
                                    List<string> contracts = null;
                                    // list_Group receives the path once per contract, not once per
                                    // group.
                                    list_Group.Add(strGroup);
                                    // Get-or-create: an existing list is reused and a new one is
                                    // made on first use; writing it back is harmless either way.
                                    if (!(dict_GroupToSymbol.TryGetValue(strGroup, out contracts)))
                                    {
                                        contracts = new List<string>();
                                    }
                                    dict_GroupToSymbol[strGroup] = contracts;
                                    dict_SymbolToGroup[arr3Str[0]] = strGroup;
                                    contracts.Add(arr3Str[0]);
                                    continue;
                                }
                                else if (arr3Str[0].StartsWith("TC.F2."))
                                {
                                    continue;
                                }

                                // Anything else at depth 3 is a further level; its code, not its
                                // name, becomes the fourth path part.
                                foreach (string Result4 in QuoteAPI.GetSymbolClassifications(arrSymbolClassificationItem[0], arr1Str[0], arr2Str[0], arr3Str[0], "").Split('|'))
                                {
                                    arr4Str = Result4.Split(',');

                                    if (arr4Str[0].StartsWith("TC.F."))
                                    {
                                        // Depth-4 futures contract: e.g. with level-3 code "c" the
                                        // group is "T.A.B.c".
                                        string strGroup = arrSymbolClassificationItem[1] + "." + arr1Str[1] + "." + arr2Str[1] + "." + arr3Str[0];
                                        List<string> contracts = null;
                                        list_Group.Add(strGroup);
                                        if (!(dict_GroupToSymbol.TryGetValue(strGroup, out contracts)))
                                        {
                                            contracts = new List<string>();
                                        }
                                        dict_GroupToSymbol[strGroup] = contracts;
                                        dict_SymbolToGroup[arr4Str[0]] = strGroup;
                                        contracts.Add(arr4Str[0]);
                                        continue;
                                    }
                                    else if (arr4Str[0].StartsWith("TC.F2."))
                                    {
                                        continue;
                                    }

                                    // At depth 5 option contracts are grouped directly; any other
                                    // item is treated as one more level.
                                    foreach (string Result5 in QuoteAPI.GetSymbolClassifications(arrSymbolClassificationItem[0], arr1Str[0], arr2Str[0], arr3Str[0], arr4Str[0]).Split('|'))
                                    {
                                        arr5Str = Result5.Split(',');

                                        if (arr5Str[0].StartsWith("TC.O."))
                                        {
                                            // e.g. level-4 code "d" gives the group "T.A.B.c.d".
                                            string strGroup = arrSymbolClassificationItem[1] + "." + arr1Str[1] + "." + arr2Str[1] + "." + arr3Str[0] + "." + arr4Str[0];
                                            List<string> contracts = null;
                                            list_Group.Add(strGroup);
                                            if (!(dict_GroupToSymbol.TryGetValue(strGroup, out contracts)))
                                            {
                                                contracts = new List<string>();
                                            }
                                            dict_GroupToSymbol[strGroup] = contracts;
                                            dict_SymbolToGroup[arr5Str[0]] = strGroup;
                                            contracts.Add(arr5Str[0]);
                                        }
                                        else
                                        {
                                            // The depth-6 query joins the level-4 and level-5
                                            // codes with '.' into the fifth argument, e.g. "d.e",
                                            // and its option contracts go under "T.A.B.c.d.e".
                                            // Non-option items at this depth are ignored.
                                            foreach (string Result6 in QuoteAPI.GetSymbolClassifications(arrSymbolClassificationItem[0], arr1Str[0], arr2Str[0], arr3Str[0], arr4Str[0] + "." + arr5Str[0]).Split('|'))
                                            {
                                                arr6Str = Result6.Split(',');

                                                if (arr6Str[0].StartsWith("TC.O."))
                                                {
                                                    string strGroup = arrSymbolClassificationItem[1] + "." + arr1Str[1] + "." + arr2Str[1] + "." + arr3Str[0] + "." + arr4Str[0] + "." + arr5Str[0];
                                                    List<string> contracts = null;
                                                    list_Group.Add(strGroup);
                                                    if (!(dict_GroupToSymbol.TryGetValue(strGroup, out contracts)))
                                                    {
                                                        contracts = new List<string>();
                                                    }
                                                    dict_GroupToSymbol[strGroup] = contracts;
                                                    dict_SymbolToGroup[arr6Str[0]] = strGroup;
                                                    contracts.Add(arr6Str[0]);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Rebuilds the SymbolGroup tree and resets every box's combo from the fresh maps.
            LoadGroupList();
            #endregion
        }

        #region Framework Methods

        /// <summary>
        /// Every quote goes to all five boxes without filtering here.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            this.FutOrderBox.QuoteAPI_OnQuoteData(SecurityType, DataType, QuoteData);
            this.FutOBOrderBox.QuoteAPI_OnQuoteData(SecurityType, DataType, QuoteData);
            this.OptOrderBox.QuoteAPI_OnQuoteData(SecurityType, DataType, QuoteData);
            this.Fut2OrderBox.QuoteAPI_OnQuoteData(SecurityType, DataType, QuoteData);
            this.Opt2OrderBox.QuoteAPI_OnQuoteData(SecurityType, DataType, QuoteData);
        }

        /// <summary>
        /// Builds the tree from list_Group, then calls ResetCombo on every box so each reloads from
        /// BaseGroup.
        /// </summary>
        private void LoadGroupList()
        {
            //產生清單
            if (this.BaseGroup != null)
            {
                this.BaseGroup.ClearData();
            }
            else
            {
                this.BaseGroup = new SymbolGroup();
            }
            foreach (string strGroup in list_Group)
            {
                AddGroupList(this.BaseGroup, strGroup, strGroup);
            }

            this.FutOrderBox.ResetCombo();
            this.FutOBOrderBox.ResetCombo();
            this.OptOrderBox.ResetCombo();
            this.Fut2OrderBox.ResetCombo();
            this.Opt2OrderBox.ResetCombo();
        }

        /// <summary>
        /// 加入OrderBox清單, SymbolGroup 結構化的 Combo 清單
        /// </summary>
        /// <param name="pGroup">上層 SymbolGroup 結構</param>
        /// <param name="strGroup">下層 SymbolGroup</param>
        /// <param name="strGroupName">顯示Group</param>
        private void AddGroupList(SymbolGroup pGroup, string strGroup, string strGroupName)
        {
            // Inserts one dotted path into the tree, one segment per recursion level: it splits at
            // the first '.', reuses or creates the child for that segment, and recurses with the
            // rest. When the rest is empty, the node reached stores the full path as strGroupName;
            // e.g. "T.A.B" builds root→T→A→B and B.strGroupName becomes "T.A.B". A path starting
            // with '.' gives nPos 0, so the whole remainder is treated as one segment.
            if (strGroup == "")
            {
                pGroup.strGroupName = strGroupName;
                return;
            }

            string currentGroup;
            string nextGroup = "";
            SymbolGroup nextGroupObj = null;

            int nPos = strGroup.IndexOf('.');
            if (nPos > 0)
            {
                currentGroup = strGroup.Substring(0, nPos);
                nextGroup = strGroup.Substring(nPos + 1, strGroup.Length - nPos - 1);
            }
            else
            {
                currentGroup = strGroup;
            }

            if (!(pGroup.dict_NextLevel.TryGetValue(currentGroup, out nextGroupObj)))
            {
                nextGroupObj = new SymbolGroup();
                pGroup.dict_NextLevel[currentGroup] = nextGroupObj;
                pGroup.list_NextLevel.Add(currentGroup);
                // Set on the parent each time it gains a new child, from the full path's part
                // count, so the last path that added a child decides it; e.g. adding "T.A.B"
                // writes 3 on every node it creates a child under.
                pGroup.nPointCount = GetDecimalPoint(strGroupName);
            }

            AddGroupList(nextGroupObj, nextGroup, strGroupName);
        }

        /// <summary>
        /// Counts '.'-separated parts, e.g. "T.A.B" gives 3 and "1.25" gives 2; an empty string
        /// gives 1.
        /// </summary>
        private int GetDecimalPoint(string strText)
        {
            return strText.Split(new char[] { '.' }).Length;
        }

        /// <summary>
        /// 解析小數位數
        /// </summary>
        /// <param name="price"></param>
        /// <param name="Number"></param>
        /// <param name="Fraction"></param>
        public void PriceDenoParser(string price, out string Number, out string Fraction)
        {
            // Splits a fractional price of the form "whole numerator/denominator": "12 3/8" gives
            // Number "12" and Fraction "3", and the denominator is dropped. A price without '/'
            // goes to Number unchanged. A price with '/' but no space, such as "3/8", has no
            // second part and throws IndexOutOfRangeException.
            Number = "";
            Fraction = "";
            if (price.Contains('/'))
            {
                string[] NumberStr = price.Split(new char[] { ' ' });
                string[] FractionStr = NumberStr[1].Split(new char[] { '/' });
                Number = NumberStr[0];
                Fraction = FractionStr[0];
            }
            else
            {
                Number = price;
            }
        }

        #endregion

        #region Broadcast Message

        /// <summary>
        /// Dispatches registered framework messages by group name; other names and non-string
        /// groups are ignored. Only some cases catch exceptions: I4_ChangeSymbol and the visibility
        /// cases let them reach the caller.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            string strGroup = Group as string;
            if (strGroup != null)
            {
                switch (strGroup)
                {
                    case "I4_ChangeSymbol":
                        {
                            TCoreAPI.DataObject dObj = null;
                            // Messages without a DataObject, or whose StrParam names another
                            // layout, are dropped.
                            if (!((dObj = (MsgData as TCoreAPI.DataObject)) is TCoreAPI.DataObject))
                            {
                                break;
                            }

                            if (dObj.StrParam != m_sMyLayoutName)
                            {
                                break;
                            }

                            string symbol = dObj.Symbol;

                            // Symbols containing '^' are handled only when they are "TC.F2."
                            // spreads, which go to the second futures box on tab 1; other '^'
                            // symbols are dropped. Side and Qty default to 1 when empty, and
                            // non-numeric text makes Convert.ToInt16 throw.
                            if(symbol.Contains('^'))
                            {
                                if (symbol.Contains("TC.F2."))
                                {
                                    int nSide = dObj.Side != null && dObj.Side != "" ? Convert.ToInt16(dObj.Side) : 1;
                                    int qty = 1;
                                    qty = dObj.Qty != null && dObj.Qty != "" ? Convert.ToInt16(dObj.Qty) : 1;
                                    this.TabCtrl_OrderBox.SelectedIndex = 1;
                                    this.Fut2OrderBox.ChangeSymbol(symbol, dObj.SecurityType, dObj.SecurityName, qty, nSide, dObj.Price);
                                }
                                break;
                            }


                            // Side defaults to 1 and is read only for single-line symbols, so
                            // multi-line symbols keep 1. For security type "99" any side other
                            // than 1 becomes 2, e.g. 3 becomes 2.
                            int temp = 1;
                            int iQty = 1;
                            if (symbol.Contains("\n") == false)
                            {
                                temp = dObj.Side != null && dObj.Side != "" ? Convert.ToInt16(dObj.Side) : 1;
                                //如果為價措就變更比例
                                if (dObj.SecurityType == "99")
                                {
                                    temp = temp == 1 ? 1 : 2;
                                }
                            }
                            iQty = dObj.Qty != null && dObj.Qty != "" ? Convert.ToInt16(dObj.Qty) : 1;

                            // Futures: a HOT alias is replaced by its hot-month symbol; TWF
                            // futures go to tab 0 and other futures to tab 4.
                            if (symbol.Contains("TC.F."))
                            {
                                if (symbol.Contains(".HOT"))
                                {
                                    symbol = TCoreAPI.Util.GetInstrumentInfo(symbol).HotMonth;
                                }
                                if (symbol.Contains("TC.F.TWF."))
                                {
                                    this.TabCtrl_OrderBox.SelectedIndex = 0;
                                    this.FutOrderBox.ChangeSymbol(symbol, dObj.SecurityType, dObj.SecurityName, iQty, temp, dObj.Price);
                                }
                                else
                                {
                                    this.TabCtrl_OrderBox.SelectedIndex = 4;
                                    this.FutOBOrderBox.ChangeSymbol(symbol, dObj.SecurityType, dObj.SecurityName, iQty, temp, dObj.Price);
                                }
                            }
                            else if (symbol.Contains("TC.O."))
                            {
                                // Options: security types "100" and "102" and multi-line symbols
                                // go to the combination box on tab 3 with the raw Side string;
                                // other single-line options go to tab 2 with the parsed side.
                                // Symbols matching neither prefix are dropped.
                                if (dObj.SecurityType == "100")
                                {
                                    this.TabCtrl_OrderBox.SelectedIndex = 3;
                                    this.Opt2OrderBox.ChangeSymbol(dObj.SecurityType, symbol, dObj.SecurityName, dObj.Side, dObj.Price, dObj.StrikePrice, dObj.CallPut, iQty);
                                }
                                else if (dObj.SecurityType == "102")
                                {
                                    this.TabCtrl_OrderBox.SelectedIndex = 3;
                                    this.Opt2OrderBox.ChangeSymbol(dObj.SecurityType, symbol, dObj.SecurityName, dObj.Side, dObj.Price, dObj.StrikePrice, dObj.CallPut, iQty);
                                }
                                else if (symbol.Contains("\n") == false)
                                {
                                    this.TabCtrl_OrderBox.SelectedIndex = 2;
                                    this.OptOrderBox.ChangeSymbol(symbol, dObj.SecurityType, dObj.SecurityName, iQty, temp, dObj.Price);
                                }
                                else
                                {
                                    this.TabCtrl_OrderBox.SelectedIndex = 3;
                                    this.Opt2OrderBox.ChangeSymbol(dObj.SecurityType, symbol, dObj.SecurityName, dObj.Side, dObj.Price, dObj.StrikePrice, dObj.CallPut, iQty);
                                }
                            }
                        }
                        break;
                    // Accepts a symbol only if its first line is a known contract in
                    // dict_SymbolToGroup and the layout matches; it handles options only,
                    // multi-line ones on tab 3 and single-line ones on tab 2. The early returns
                    // leave the method exactly as break would.
                    case "DockTrader_ChangeSymbolOPT2":
                        {
                            try
                            {
                                TCoreAPI.DataObject dObj = null;
                                if (!((dObj = (MsgData as TCoreAPI.DataObject)) is TCoreAPI.DataObject))
                                {
                                    return;
                                }

                                if (!dict_SymbolToGroup.ContainsKey(dObj.Symbol.Split('\n')[0])
                                    || dObj.StrParam != m_sMyLayoutName)
                                {
                                    return;
                                }

                                int nSide = 1, iQty = 1;
                                string currentSymbol = dObj.Symbol;
                                if (currentSymbol.Contains("\n") == false)
                                {
                                    nSide = dObj.Side != null && dObj.Side != "" ? Convert.ToInt16(dObj.Side) : 1;
                                }
                                iQty = dObj.Qty != null && dObj.Qty != "" ? Convert.ToInt16(dObj.Qty) : 1;
                                if (currentSymbol.Contains("TC.O."))
                                {
                                    if (currentSymbol.Contains("\n"))
                                    {
                                        this.TabCtrl_OrderBox.SelectedIndex = 3;
                                        this.Opt2OrderBox.ChangeSymbol(dObj.SecurityType, currentSymbol, dObj.SecurityName, dObj.Side, dObj.Price, dObj.StrikePrice, dObj.CallPut, iQty);
                                    }
                                    else
                                    {
                                        this.TabCtrl_OrderBox.SelectedIndex = 2;
                                        this.OptOrderBox.ChangeSymbol(currentSymbol, dObj.SecurityType, dObj.SecurityName, iQty, nSide, dObj.Price);
                                    }
                                }
                            }
                            catch (Exception loadExp)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, loadExp.Message + System.Environment.NewLine + loadExp.StackTrace);
                            }
                        }
                        break;
                    // One-time reply to the constructor's request: unregistered first so later
                    // broadcasts of it are not handled. The selector changes only when the account
                    // differs from orderData.Account and the lock is off.
                    case "DockTrader_SelectedAccount":
                        try
                        {
                            Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");

                            strDockAccount = MsgData as string;

                            if (orderData != null && !orderData.Account.Equals(strDockAccount) && !acclock)
                            {
                                AccountSelector.SetAccount(strDockAccount);
                            }
                        }
                        catch (Exception loadExp)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, loadExp.Message + System.Environment.NewLine + loadExp.StackTrace);
                        }
                        break;
                    // Same as the reply case but stays registered, so every dock account change is
                    // followed unless locked.
                    case "DockTrader_ChangeAccount":

                        try
                        {
                            strDockAccount = MsgData as string;

                            if (orderData != null && !orderData.Account.Equals(strDockAccount) && !acclock)
                            {
                                AccountSelector.SetAccount(strDockAccount);
                            }
                        }
                        catch (Exception loadExp)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, loadExp.Message + System.Environment.NewLine + loadExp.StackTrace);
                        }
                        break;
                    // Accepts "name,hashcode" only while this control has no layout name and has a
                    // parent, and only when the hashcode matches this instance; e.g. "L1,1234"
                    // names it "L1" when GetHashCode() is 1234. Other controls receiving the same
                    // broadcast ignore it.
                    case "DockTrader_SetLayoutName":
                        try
                        {
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName)
                                && this.Parent != null
                                && MsgData != null
                                && MsgData is string)
                            {
                                String[] data = (MsgData as string).Split(new char[] { ',' });
                                if (data.Length > 1)
                                {
                                    String sIndex = data[1];
                                    if (sIndex == this.GetHashCode().ToString())
                                    {
                                        m_sMyLayoutName = data[0];
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "DockTrader_SetLayoutName " + MsgData.ToString());
                                    }
                                }
                            }
                        }
                        catch (Exception loadExp)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, loadExp.Message + System.Environment.NewLine + loadExp.StackTrace);
                        }
                        break;
                    // Learns the layout name first if needed, then records the visible layout; a
                    // layout already in the set marks a repeat, which is not queued again. For
                    // this control's own layout the status is queued for doStatus and the status
                    // worker is created and started, or resumed.
                    case "DockTrader_Visible":
                        {
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                if ((this.Parent as Grid) != null)
                                {
                                    var parent = ((this.Parent as Grid).Parent as Control)?.Tag as Grid;
                                    if (parent != null)
                                    {
                                        string data = parent.Tag as string;
                                        if (data != null)
                                        {
                                            m_sMyLayoutName = data;
                                        }
                                    }
                                }
                                if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                                {
                                    Func.SendMessage(this, Define.MessageType.BroadCast, null, "DockTrader_GetLayoutName");
                                }
                            }
                            if (MsgData == null || !(MsgData is string))
                            {
                                break;
                            }

                            string sName = MsgData as string;
                            m_strVisibleLayout = sName;
                            bool bFirst = true;

                            if (!string.IsNullOrWhiteSpace(sName))
                            {
                                if (dictVisibleLayout.ContainsKey(sName))
                                {
                                    bFirst = false;
                                }
                                else
                                {
                                    dictVisibleLayout[sName] = sName;
                                }
                            }

                            if (isLoaded2 && this.Parent != null && sName == m_sMyLayoutName && bFirst)
                            {
                                this.WidgetVisibleStatusQueue.Enqueue("Visible");
                                if (widget_VisibleStatus == null)
                                {
                                    widget_VisibleStatus = new Widget_VisibleStatus(this);
                                    widget_VisibleStatus.Start();
                                }
                                else
                                {
                                    widget_VisibleStatus.Resume();
                                }
                            }
                        }
                        break;
                    // Mirror of Visible: removes the layout from the set and queues "InVisible"
                    // for this control's own layout; unlike Visible there is no repeat check.
                    case "DockTrader_Invisible":
                        {
                            if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
                            {
                                if ((this.Parent as Grid) != null)
                                {
                                    var parent = ((this.Parent as Grid).Parent as Control)?.Tag as Grid;
                                    if (parent != null)
                                    {
                                        string data = parent.Tag as string;
                                        if (data != null)
                                        {
                                            m_sMyLayoutName = data;
                                        }
                                    }
                                }
                                if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                                {
                                    Func.SendMessage(this, Define.MessageType.BroadCast, null, "DockTrader_GetLayoutName");
                                }
                            }
                            if (MsgData == null || !(MsgData is string))
                            {
                                break;
                            }

                            string sName = MsgData as string;
                            if (!string.IsNullOrWhiteSpace(sName))
                            {
                                dictVisibleLayout.Remove(sName);
                            }
                            if (isLoaded2 && this.Parent != null && sName == m_sMyLayoutName)
                            {
                                this.WidgetVisibleStatusQueue.Enqueue("InVisible");
                                if (widget_VisibleStatus == null)
                                {
                                    widget_VisibleStatus = new Widget_VisibleStatus(this);
                                    widget_VisibleStatus.Start();
                                }
                                else
                                {
                                    widget_VisibleStatus.Resume();
                                }
                            }
                        }
                        break;
                    // Marks this control as inside a popup only when the named layout is its own;
                    // empty or non-string data is ignored.
                    case "DockTrader_PopupLayoutBegin":
                        {
                            if (MsgData == null || !(MsgData is string))
                            {
                                break;
                            }

                            string sName = MsgData as string;
                            if (string.IsNullOrWhiteSpace(sName))
                            {
                                break;
                            }
                            if (sName == this.m_sMyLayoutName)
                            {
                                this.IsPopup = true;
                            }
                        }
                        break;
                    // Clears the popup mark under the same conditions.
                    case "DockTrader_PopupLayoutEnd":
                        {
                            if (MsgData == null || !(MsgData is string))
                            {
                                break;
                            }

                            string sName = MsgData as string;
                            if (string.IsNullOrWhiteSpace(sName))
                            {
                                break;
                            }
                            if (sName == this.m_sMyLayoutName)
                            {
                                this.IsPopup = false;
                            }
                        }
                        break;
                    // Sets the layout-change flag whichever layout is changing, re-reads the
                    // layout name from the parent chain (overwriting the current name when the
                    // chain yields one) and always broadcasts a name request.
                    case "DockTrader_LayoutChanging":
                        {
                            this.IsDockLayoutChanging = true;

                            var parent = (this.Parent as Grid);
                            if (parent != null)
                            {
                                var controlParent = (parent.Parent as Control)?.Tag as Grid;
                                if (controlParent != null)
                                {
                                    var data = controlParent.Tag as string;
                                    if (data != null)
                                    {
                                        m_sMyLayoutName = data;
                                    }
                                }
                            }

                            Func.SendMessage(this, Define.MessageType.BroadCast, null, "DockTrader_GetLayoutName");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Drains the status queue keeping the last value, waits a second on the calling thread,
        /// then applies at most one change; statuses queued during that wait stay for the next
        /// call. "Visible" subscribes only when currently unsubscribed and the layout is still in
        /// the visible set; "InVisible" unsubscribes only when currently subscribed and the layout
        /// has left it, e.g. a queue of "Visible","InVisible" ends in an unsubscribe once the
        /// layout was removed.
        /// </summary>
        public void doStatus(object state)
        {
            try
            {
                string lastStatus = null;
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[" + this.GetHashCode().ToString() + "]" + String.Format("[doStatus] WidgetVisibleStatusQueue：{0}", WidgetVisibleStatusQueue.Count));
                if (WidgetVisibleStatusQueue.Count > 0)
                {
                    string strTmp;
                    while (WidgetVisibleStatusQueue.TryDequeue(out strTmp)) { lastStatus = strTmp; } //取出最新狀態
                    Thread.Sleep(1000); //1秒內無後續動作集合中狀態均丟棄

                    if (m_bVisibleStatus == false
                    && string.IsNullOrWhiteSpace(lastStatus) == false
                    && lastStatus.Equals("Visible")
                    && dictVisibleLayout.ContainsKey(this.m_sMyLayoutName))
                    {
                        Widget_Visible();
                    }
                    else if (m_bVisibleStatus == true
                          && string.IsNullOrWhiteSpace(lastStatus) == false
                          && lastStatus.Equals("InVisible")
                          && !dictVisibleLayout.ContainsKey(this.m_sMyLayoutName))
                    {
                        Widget_InVisible();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Marks the widget visible and resubscribes every counted symbol without changing the
        /// counts.
        /// </summary>
        public void Widget_Visible()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[" + this.GetHashCode().ToString() + "]" + "[DockTrader_Visible]");
                this.m_bVisibleStatus = true;

                #region 訂閱
                foreach (string key in dict_QuoteSymbolData.Keys)
                {
                    Quote.SubSymbol(QuoteAPI, 1, key);
                }
                #endregion
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, exception.Message + System.Environment.NewLine + exception.StackTrace);
            }
        }

        /// <summary>
        /// Marks the widget hidden and drops every counted symbol's subscription while keeping the
        /// counts, so Widget_Visible can restore them.
        /// </summary>
        public void Widget_InVisible()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[" + this.GetHashCode().ToString() + "]" + "[DockTrader_InVisible]");
                this.m_bVisibleStatus = false;

                #region 退訂
                foreach (string key in dict_QuoteSymbolData.Keys)
                {
                    Quote.UnSubSymbol(QuoteAPI, 1, key);
                }
                #endregion
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, exception.Message + System.Environment.NewLine + exception.StackTrace);
            }
        }
        #endregion

        #region 右下 Order區塊用鎖按鈕
 

        /// <summary>
        /// Toggles the lock: the image style and the selector's enabled state follow acclock, so a
        /// locked selector changes neither by hand nor through dock account messages.
        /// </summary>
        private void AccImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (acclock == false)
                {
                    accLockImage.Style = Func.GetResource("LockImageStyle", "") as Style;

                    acclock = !acclock;

                    AccountSelector.IsEnabled = !acclock;
                }
                else
                {

                    accLockImage.Style = Func.GetResource("UnLockImageStyle", "") as Style;

                    acclock = !acclock;

                    AccountSelector.IsEnabled = !acclock;
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, exception.Message + System.Environment.NewLine + exception.StackTrace);
            }
        }
        #endregion

        #region Order儲存與讀取

        /// <summary>
        /// 讀取Ini文件Key列表
        /// </summary>
        /// <param name="section">區段設定名稱</param>
        /// <param name="path">文件路徑</param>
        /// <returns>返回Key列表</returns>
        public string GetSection(string section, string path)
        {
            // Returns a section's raw text, its key=value entries still separated by NUL
            // characters as WritePrivateProfileSection expects, or null when the section is empty
            // or absent. The buffer holds 65535 bytes; IntPtrToString takes ownership and frees
            // it.
            UInt32 ReturnCode = 65535; //設定大小65535位元組
            IntPtr retVal = Marshal.AllocCoTaskMem((int)ReturnCode); //建立資料區
            UInt32 bytesReturned = GetPrivateProfileSection(section, retVal, ReturnCode, path);
            return IntPtrToString(retVal, bytesReturned);
        }

        /// <summary>
        /// byte數組轉string
        /// </summary>
        /// <param name="pReturnedString"></param>
        /// <param name="bytesReturned"></param>
        /// <returns></returns>
        private string IntPtrToString(IntPtr pReturnedString, UInt32 bytesReturned)
        {
            // Frees the buffer in both branches; a count of 0 yields null. The count is used as
            // the ANSI string length, so the NUL separators inside stay in the string.
            if (bytesReturned == 0)
                Marshal.FreeCoTaskMem(pReturnedString);
            else
            {
                String returnString = Marshal.PtrToStringAnsi(pReturnedString, (int)bytesReturned).ToString();
                Marshal.FreeCoTaskMem(pReturnedString);
                return returnString;
            }
            return null;
        }

        /// <summary>
        /// 讀取委託匣Log檔
        /// </summary>
        private void LoadOrderDataFile()
        {
            // Rebuilds the order-list tabs. Every tab with content is removed (tabs with null
            // Content stay), then the tabs are recreated from a default name when the ini file
            // does not exist, or from the saved name list. Runs after each account update, so
            // every list control is built with the current account map.
            try
            {
                // Tabs are collected first and removed afterwards, because removing from Items
                // while enumerating it would throw.
                List<TabItem> tlist = new List<TabItem>();
                foreach (TabItem titem in TabCtrl_OrderDataList.Items)
                {
                    if (titem.Content != null)
                    {
                        tlist.Add(titem);
                    }
                }
                foreach (TabItem ti in tlist)
                {
                    TabCtrl_OrderDataList.Items.Remove(ti);
                }

                list_tabHeaders.Clear();

                strOrderDataFilePath = Prop.AppUsersRootPath + "BatchOrderData.ini";

                // First run: the default list gets an empty section, becomes the saved name list,
                // and its tab is created with bNew true, which writes the empty section again.
                if (!File.Exists(Prop.AppUsersRootPath + "BatchOrderData.ini"))
                {
                    string ss_defaultName = (Func.GetAppCommonProperty("TWBatchOrderBoxDefaultListName", "委託匣")).ToString();
                    WritePrivateProfileString(ss_defaultName, "count", "0", strOrderDataFilePath);
                    Func.SetAppCommonProperty("TWBatchOrderBoxTabNameList", ss_defaultName, false);
                    AddTabitem(ss_defaultName, this.m_dicAccount, true);
                    SaveTabName();

                }
                else
                {
                    // Saved names are split on ','; each tab keeps its existing ini section
                    // because bNew is false. A missing setting yields the default name.
                    string[] ss_DefaultList = (Func.GetAppCommonProperty("TWBatchOrderBoxTabNameList", "委託匣")).ToString().Split(',');
                    foreach (string ss_Default in ss_DefaultList)
                    {
                        AddTabitem(ss_Default, this.m_dicAccount, false);
                    }
                    SaveTabName();
                }
                // Selects the first tab when the control holds more than one item.
                if (TabCtrl_OrderDataList.Items.Count > 1)
                {
                    TabCtrl_OrderDataList.SelectedIndex = 0;
                }
            }
            catch (Exception expss)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, expss.StackTrace);
            }
        }

        /// <summary>
        /// 新增分頁彈窗
        /// </summary>
        /// <param name="strname"></param>
        /// <param name="dicAccount"></param>
        private void AddTabitem(string strname, ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount> dicAccount, bool bNew = true)
        {
            // Creates a list tab named strname just before the current last item; the tab control
            // must already hold at least one item, otherwise Insert gets index -1 and throws. The
            // header is a TextBlock whose double click renames the tab. When the style's template
            // has no CloseButton, the tab stays without content, header entry or ini section.
            TabItem newItem = new TabItem();
            TextBlock textbox = new TextBlock();
            textbox.Foreground = Func.GetResource("TWBatchOrderBox.TextBoxForeground", null) as System.Windows.Media.SolidColorBrush;
            textbox.Text = strname;
            textbox.MouseDown += OrderDataListTabItem_MouseDown;

            newItem.Header = textbox;

            var insertIndex = TabCtrl_OrderDataList.Items.Count;
            TabCtrl_OrderDataList.Items.Insert(insertIndex - 1, newItem);

            try
            {
                newItem.Style = Func.GetResource("CloseTabItemStyle", null) as Style;
                newItem.ApplyTemplate();

                Button CloseBtn = newItem.Template.FindName("CloseButton", newItem) as Button;
                if (CloseBtn == null)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "The CloseButton is not exists!");
                    return;
                }
                CloseBtn.Click += Btn_close_Click;
                // The tab and its close button reference each other through Tag; Btn_close_Click
                // reads the tab back from the button.
                newItem.Tag = CloseBtn;
                CloseBtn.Tag = newItem;

                OrderDataListCtrl ListControl = new OrderDataListCtrl(dicAccount);
                newItem.Content = ListControl;
                // SetMainControl gives the list its owner and its ini section name.
                ListControl.SetMainControl(this, strname);
                list_tabHeaders.Add(strname);

                // New tabs start with count=0 in their own section; tabs restored from the saved
                // list keep whatever their section holds.
                if (bNew)
                {
                    WritePrivateProfileString(strname, "count", "0", strOrderDataFilePath);
                }
            }
            catch (Exception exss)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, exss.StackTrace);
            }
        }

        /// <summary>
        /// 委託匣-資料分頁
        /// 刪除資料分頁
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Deletes a list tab after confirmation. With two or fewer items in the tab control it
            // refuses, so the last list cannot be removed. On confirm the tab is removed, its
            // section is written with null contents, its header leaves the saved list, and
            // selection moves back one tab.
            try
            {
                if (sender != null && sender is Button && (sender as Button).Tag != null)
                {
                    if (TabCtrl_OrderDataList.Items.Count <= 2)
                    {
                        DialogWindow dlg = new DialogWindow();
                        dlg.Owner = Window.GetWindow(this);
                        dlg.txtBlock1.Text = Func.GetResource("TWBatchOrderBox.Warning.k02", "不可移除")?.ToString();
                        dlg.btn_no.Visibility = Visibility.Hidden;
                        dlg.Topmost = true;
                        dlg.ShowDialog();
                        return;
                    }
                    TabItem tabItem = (sender as Button).Tag as TabItem;
                    DialogWindow popupWindow = new DialogWindow();
                    popupWindow.Owner = Window.GetWindow(this);
                    popupWindow.txtBlock1.Text = Func.GetResource("TWBatchOrderBox.Warning.k01", "確定移除?")?.ToString();
                    popupWindow.btn_ok.Margin = new Thickness(0);
                    popupWindow.Topmost = true;
                    if (popupWindow.ShowDialog() == true)
                    {
                        tabItem.DataContext = null;
                        string _headerText = (tabItem.Header as TextBlock).Text;
                        TabCtrl_OrderDataList.Items.Remove(tabItem);
                        WritePrivateProfileSection(_headerText, null, strOrderDataFilePath);
                        list_tabHeaders.Remove(_headerText);
                        SaveTabName();

                        if (TabCtrl_OrderDataList.SelectedIndex > 0)
                        {
                            TabCtrl_OrderDataList.SelectedIndex -= 1;
                        }
                    }
                }
            }
            catch (Exception exss)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, exss.StackTrace);
            }
        }

        /// <summary>
        /// 委託匣-資料分頁
        /// header屬性變更(雙擊)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrderDataListTabItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Renames the tab raised as sender, reading its Header via ToString. A new name is
            // applied only when it differs and is unused: the section text is copied under the new
            // name, the old section is written with null contents, and the header becomes a plain
            // string.
            try
            {
                TabItem tItem = sender as TabItem;
                String st = tItem.Header.ToString();
                AddTabWindow AddWin = new AddTabWindow();
                AddWin.strDefaultName = st;
                if (AddWin.ShowDialog() == true)
                {
                    if (st != AddWin.sTabName && !list_tabHeaders.Contains(AddWin.sTabName))
                    {
                        string strIniKey = GetSection(st, strOrderDataFilePath);
                        WritePrivateProfileSection(AddWin.sTabName, strIniKey, strOrderDataFilePath);
                        WritePrivateProfileSection(st, null, strOrderDataFilePath);
                        list_tabHeaders.Remove(st);
                        tItem.Header = AddWin.sTabName;
                        list_tabHeaders.Add(AddWin.sTabName);
                        SaveTabName();
                    }
                }
            }
            catch (Exception exss)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, exss.Message + System.Environment.NewLine + exss.StackTrace);
            }
        }

        /// <summary>
        /// 委託匣-資料分頁
        /// header屬性變更(mousedown)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrderDataListTabItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Renames on a double click, working on the selected tab rather than the clicked
            // TextBlock. Only a new, unused name is applied: the ini section is copied, the old
            // one is written with null contents, and the header text and saved list are updated.
            try
            {
                if (e.ClickCount == 2)
                {
                    TabItem tItem = TabCtrl_OrderDataList.SelectedItem as TabItem;
                    String st = (tItem.Header as TextBlock).Text;
                    AddTabWindow AddWin = new AddTabWindow();
                    AddWin.strDefaultName = st;
                    if (AddWin.ShowDialog() == true)
                    {
                        if (st != AddWin.sTabName && !list_tabHeaders.Contains(AddWin.sTabName))
                        {
                            string strIniKey = GetSection(st, strOrderDataFilePath);
                            WritePrivateProfileSection(AddWin.sTabName, strIniKey, strOrderDataFilePath);
                            WritePrivateProfileSection(st, null, strOrderDataFilePath);
                            list_tabHeaders.Remove(st);
                            (tItem.Header as TextBlock).Text = AddWin.sTabName;
                            list_tabHeaders.Add(AddWin.sTabName);
                            SaveTabName();
                        }
                    }
                }
            }
            catch (Exception exss)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, exss.Message + System.Environment.NewLine + exss.StackTrace);
            }
        }

        /// <summary>
        /// 委託匣-儲存分頁
        /// </summary>
        private void SaveTabName()
        {
            // Persists tab names joined with ',', e.g. ["A","B"] gives "A,B" and an empty list
            // saves "". A name containing ',' comes back as two tabs on the next load, since
            // LoadOrderDataFile splits on ','.
            string strHeader = "";
            foreach (string tabHeader in list_tabHeaders)
            {
                strHeader += tabHeader + ",";
            }
            strHeader = strHeader.TrimEnd(new char[] { ',' });
            Func.SetAppCommonProperty("TWBatchOrderBoxTabNameList", strHeader, false);
        }

        #endregion
        private void comboAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        public void AccountChanged()
        {
        }

        /// <summary>
        /// Clears the loaded flags, then tells a move within the dock (Parent still set) from
        /// removal (Parent null). A move unsubscribes unless it is a popup or a layout change, and
        /// a layout change is recorded for the next Loaded. Removal unregisters the messages and
        /// clears MainGrid; no unsubscribe happens in that branch.
        /// </summary>
        private void UserControl_UnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[" + this.GetHashCode().ToString() + "]" + "[UserControl1_Unloaded]");
                isLoaded2 = false;
                m_bIsLoadedOver = false;
                #region 退訂
                if (this.Parent != null)
                {
                    if (IsPopup == false && IsDockLayoutChanging == false)
                    {
                        foreach (string key in dict_QuoteSymbolData.Keys)
                        {
                            Quote.UnSubSymbol(QuoteAPI, 1, key);
                        }
                    }
                    if (IsDockLayoutChanging == true)
                    {
                        m_nDockLayoutChanging = 1;
                    }
                }
                #endregion
                if (this.Parent == null)
                {
                    #region UnRegister Message
                    Func.UnRegisterMessage(this, "DockTrader_Visible");
                    Func.UnRegisterMessage(this, "DockTrader_Invisible");
                    Func.UnRegisterMessage(this, "DockTrader_SetLayoutName");
                    Func.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
                    Func.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
                    Func.UnRegisterMessage(this, "DockTrader_LayoutChanging");
                    Func.UnRegisterMessage(this, "DockTrader_ChangeAccount");
                    Func.UnRegisterMessage(this, "DockTrader_ChangeSymbolOPT2");
                    Func.UnRegisterMessage(this, "I4_ChangeSymbol");
                    #endregion
                    // The helper thread only queues the clear; it runs on the UI thread at
                    // ContextIdle priority, after pending layout and input work.
                    new Thread(delegate ()
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                        {
                            try
                            {
                                MainGrid.Children.Clear();
                            }
                            catch (Exception exception)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, exception.Message + System.Environment.NewLine + exception.StackTrace);
                            }
                        }
                        ));
                    }).Start();
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, exception.Message + System.Environment.NewLine + exception.StackTrace);
            }
        }

        /// <summary>
        /// Counts a subscription request and subscribes; empty symbols and a null QuoteAPI are
        /// ignored. On a background thread under the dictionary lock, a first request sets the
        /// count to 1, and a repeated one raises it and unsubscribes before subscribing again, e.g.
        /// two requests for "S" leave count 2 with one live subscription. A null symbol makes
        /// ContainsKey throw inside the thread, which is logged.
        /// </summary>
        public void DoSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null)
            {
                return;
            }
            else
            {
                new Thread(delegate ()
                {
                    try
                    {
                        lock (this.dict_QuoteSymbolData)
                        {
                            if (this.dict_QuoteSymbolData.ContainsKey(symbol))
                            {
                                this.dict_QuoteSymbolData[symbol]++;
                                Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                            }
                            else
                                this.dict_QuoteSymbolData[symbol] = 1;
                            Quote.SubSymbol(QuoteAPI, 1, symbol);
                        }
                    }
                    catch (Exception exception)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, exception.Message + System.Environment.NewLine + exception.StackTrace);
                    }
                }).Start();
            }
        }

        /// <summary>
        /// Releases one subscription request. Under the same lock the count drops by one and the
        /// subscription is kept while it stays above 0, e.g. 2 to 1 keeps it and 1 to 0 removes the
        /// entry and unsubscribes; a symbol with no entry is unsubscribed anyway.
        /// </summary>
        public void DoUnSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null)
            {
                return;
            }
            else
            {
                new Thread(delegate ()
                {
                    try
                    {
                        lock (this.dict_QuoteSymbolData)
                        {
                            bool isRemove = true;
                            if (this.dict_QuoteSymbolData.ContainsKey(symbol))
                            {
                                this.dict_QuoteSymbolData[symbol]--;
                                if (this.dict_QuoteSymbolData[symbol] > 0)
                                {
                                    isRemove = false;
                                }
                            }
                            if (isRemove)
                            {
                                this.dict_QuoteSymbolData.Remove(symbol);
                                Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, exception.Message + System.Environment.NewLine + exception.StackTrace);
                    }
                }).Start();
            }
        }

        /// <summary>
        /// Sends the active box's order with confirmation. Tab indexes map to boxes the same way
        /// throughout this class: 0 futures, 1 second futures, 2 options, 3 option combination, 4
        /// other futures. A box whose PrepareOrder returns false sends nothing.
        /// </summary>
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            switch (this.TabCtrl_OrderBox.SelectedIndex)
            {
                case 0:
                    if (this.FutOrderBox.PrepareOrder())
                    {
                        PlaceFutureOptionOrder(this.FutOrderBox.orderData);
                    }
                    break;
                case 1:
                    if (this.Fut2OrderBox.PrepareOrder())
                    {
                        PlaceFutureOptionOrder(this.Fut2OrderBox.orderData);
                    }
                    break;
                case 2:
                    if (this.OptOrderBox.PrepareOrder())
                    {
                        PlaceFutureOptionOrder(this.OptOrderBox.orderData);
                    }
                    break;
                case 3:
                    if (this.Opt2OrderBox.PrepareOrder())
                    {
                        PlaceFutureOptionOrder(this.Opt2OrderBox.orderData);
                    }
                    break;
                case 4:
                    if (this.FutOBOrderBox.PrepareOrder())
                    {
                        PlaceFutureOptionOrder(this.FutOBOrderBox.orderData);
                    }
                    break;
            }
        }

        /// <summary>
        /// Appends the active box's prepared order to the selected list, passing the box index so
        /// SyncGridOrderData can route the row back. When the selected tab's Content is not a list
        /// nothing happens, and a null SelectedItem throws into the catch.
        /// </summary>
        private void btnAddOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OrderDataListCtrl ListControl = ((TabCtrl_OrderDataList.SelectedItem as TabItem).Content as OrderDataListCtrl);
                if (ListControl != null)
                {
                    switch (this.TabCtrl_OrderBox.SelectedIndex)
                    {
                        case 0:
                            if (this.FutOrderBox.PrepareOrder())
                            {
                                ListControl.AddOrder(this.FutOrderBox.orderData, 0);
                            }
                            break;
                        case 1:
                            if (this.Fut2OrderBox.PrepareOrder())
                            {
                                ListControl.AddOrder(this.Fut2OrderBox.orderData, 1);
                            }
                            break;
                        case 2:
                            if (this.OptOrderBox.PrepareOrder())
                            {
                                ListControl.AddOrder(this.OptOrderBox.orderData, 2);
                            }
                            break;
                        case 3:
                            if (this.Opt2OrderBox.PrepareOrder())
                            {
                                ListControl.AddOrder(this.Opt2OrderBox.orderData, 3);
                            }
                            break;
                        case 4:
                            if (this.FutOBOrderBox.PrepareOrder())
                            {
                                ListControl.AddOrder(this.FutOBOrderBox.orderData, 4);
                            }
                            break;
                    }
                }
            }
            catch (Exception exss)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, exss.Message + System.Environment.NewLine + exss.StackTrace);
            }
        }

        /// <summary>
        /// Sends one order, choosing its form from the symbol: "TC.F." or "TC.O." goes as a
        /// single-symbol order, else a "TC.F2.TWF" spread as a single-symbol order with legs, else
        /// a symbol containing "O2" as a two-symbol order; other symbols send nothing. The
        /// confirmation window appears only when bConfirm is true and EnableConfirmWindow is "1",
        /// and declining returns without sending. Exceptions are logged and shown in a dialog, so a
        /// batch loop continues after it is dismissed.
        /// </summary>
        private void PlaceFutureOptionOrder(OrderBoxData OrderBoxdata, bool bConfirm = true)
        {
            try
            {
                String SN_EnableConfirmWindow = "";
                // Batch sends pass false, leaving this empty, so no window is shown.
                if (bConfirm)
                {
                    SN_EnableConfirmWindow = (Func.GetAppCommonProperty("EnableConfirmWindow", "1")).ToString();
                }
                #region 傳送委託
                // Branch order matters: a symbol containing both "TC.O." and "O2" takes this first
                // branch.
                if (OrderBoxdata.Symbol.Contains("TC.F.") || OrderBoxdata.Symbol.Contains("TC.O."))
                {
                    #region 期貨
                    if (SN_EnableConfirmWindow == "1")
                    {
                        OrderConfirmWindow cw = new OrderConfirmWindow();
                        cw.Owner = System.Windows.Window.GetWindow(this);
                        String SN_strDataName = "Data";
                        String SN_strBtnBS = "N";
                        // Side 1 is buy and 2 is sell; any other side keeps the neutral styles
                        // "Data" and "N".
                        if (OrderBoxdata.Side == 1)
                        {
                            SN_strDataName = "Buy";
                            SN_strBtnBS = "B";
                            OrderBoxdata.BuySell = Func.GetResource("BraroVan.OrderBox.c01", "buy").ToString();
                        }
                        else if (OrderBoxdata.Side == 2)
                        {
                            SN_strDataName = "Sell";
                            SN_strBtnBS = "S";
                            OrderBoxdata.BuySell = Func.GetResource("BraroVan.OrderBox.c02", "sell").ToString();
                        }
                        String SN_orderType = "none";
                        if ((OrderBoxdata.TimeInForce == "ROD"))
                        {
                            SN_orderType = Func.GetResource("BraroVan.OrderBox.s32", "ROD").ToString();
                        }
                        else if (OrderBoxdata.TimeInForce == "FOK")
                        {
                            SN_orderType = Func.GetResource("BraroVan.OrderBox.s33", "FOK").ToString();
                        }
                        else if (OrderBoxdata.TimeInForce == "IOC")
                        {
                            SN_orderType = Func.GetResource("BraroVan.OrderBox.s34", "IOC").ToString();
                        }
                        cw.SubTitle = Func.GetResource("BraroVan.OrderBox.s11", "Confirm Order").ToString();
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s12", "Contracts").ToString(), OrderBoxdata.Contract, "Header", "Header", "Data", "Data");
                        // Account and broker shown come from the selector's current
                        // selectedAccount, not from the order's own BrokerID and AccountID.
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s13", "Account").ToString(), selectedAccount.Account, "Header", "Header", "Data", "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s14", "Broker").ToString(), selectedAccount.BrokerName, "Header", "Header", "Data", "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s15", "Exchange").ToString(), OrderBoxdata.Exchange, "Header", "Header", "Data", "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s16", "BuySell").ToString(), OrderBoxdata.BuySell, "Header", "Header", SN_strDataName, "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s17", "OpenClose").ToString(), OrderBoxdata.PositionEffect, "Header", "Header", SN_strDataName, "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s18", "Type").ToString(), OrderBoxdata.OrderType + " / " + SN_orderType, "Header", "Header", SN_strDataName, "Data");
                        if (string.IsNullOrEmpty(OrderBoxdata.ShowStopPrice) == false)
                        {
                            cw.AddData(Func.GetResource("BraroVan.OrderBox.s20", "StopPrice").ToString(), OrderBoxdata.ShowStopPrice, "Header", "Header", "Data", "Data");
                        }
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s19", "Price").ToString(), OrderBoxdata.ShowPrice, "Header", "Header", "Data", "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s21", "Qty").ToString(), OrderBoxdata.Qty.ToString(), "Header", "Header", "Data", "Data");
                        cw.strBtnBS = SN_strBtnBS;
                        cw.FontSize = this.FontSize;
                        cw.dbBtnFontsize = dbBtnFontsize;

                        // For TWF contracts a session row is added. With status "t;10" and trade
                        // times "a~b;c~d" it shows the after-hours label with "(t d)"; status code
                        // "0" gives "(t)" with no label; other codes give the regular label with
                        // "(t b)". Missing entries give "()". Each status needs at least two ';'
                        // parts and the chosen session a '~'.
                        if (OrderBoxdata.Symbol.Contains("TC.F.TWF") || OrderBoxdata.Symbol.Contains("TC.O.TWF"))
                        {
                            string _PriceDisplay = "";
                            string _CntTime = "";
                            if (this.SymboltoTradeTime.ContainsKey(OrderBoxdata.Symbol) && this.SymboltoQuoteStatus.ContainsKey(OrderBoxdata.Symbol))
                            {
                                string[] strTradingTimeRes = this.SymboltoTradeTime[OrderBoxdata.Symbol].Split(';');
                                string[] strQuoteStatusRes = this.SymboltoQuoteStatus[OrderBoxdata.Symbol].Split(';');
                                _CntTime = strQuoteStatusRes[0];
                                if (strQuoteStatusRes[1] == "0")
                                {
                                    _PriceDisplay = "";
                                }
                                else if (strQuoteStatusRes[1] == "10" || strQuoteStatusRes[1] == "11")
                                {
                                    _PriceDisplay = Func.GetResource("BraroVan.OrderBox.s26", "盤後").ToString();
                                    string[] splitTime = strTradingTimeRes[1].Split('~');
                                    _CntTime = _CntTime + " " + splitTime[1];
                                }
                                else
                                {
                                    _PriceDisplay = Func.GetResource("BraroVan.OrderBox.s25", "一般").ToString();
                                    string[] splitTime = strTradingTimeRes[0].Split('~');
                                    _CntTime = _CntTime + " " + splitTime[1];

                                }
                            }
                            string ss = _PriceDisplay + "(" + _CntTime + ")";
                            cw.AddData(Func.GetResource("BraroVan.OrderBox.s23", "盤別").ToString(), ss, "Header", "Header", "Data", "Data");
                        }

                        cw.RecalculateLayout();
                        bool? result = cw.ShowDialog();
                        if (!result.GetValueOrDefault())
                        {
                            return;
                        }
                    }
                    // The request carries the order's own BrokerID and AccountID, the member ID in
                    // UserKey1 and fixed strategy and UserKey3 tags.
                    var data = new TCTradeWrapperAPILib.NOPFutOpt();
                    data.Symbol = OrderBoxdata.Symbol;
                    data.BrokerID = OrderBoxdata.BrokerID;
                    data.Account = OrderBoxdata.AccountID;
                    data.OrderQty = OrderBoxdata.Qty;
                    data.Strategy = "TWBatchOrderBox PlaceOrder";
                    data.UserKey1 = Member.MemberID;
                    data.UserKey3 = "TWBatchOrderBox";
                    data.TimeInForce = (int)OrderBoxdata.nTimeInForce;
                    data.PositionEffect = (int)OrderBoxdata.nPositionEffect;
                    data.OrderType = (int)OrderBoxdata.nOrderType;
                    data.Synthetic = 0;
                    data.Side = OrderBoxdata.Side;
                    // DayTrade is set only for non-option symbols flagged as day trades.
                    if (!OrderBoxdata.Symbol.Contains("TC.O.") &&
                        OrderBoxdata.DayTrade == true)
                    {
                        data.DayTrade = 1;
                    }

                    //委賣單價格代0就是市價
                    switch ((int)OrderBoxdata.nOrderType)
                    {
                        // Market and MarketCeiling send price "0", limit sends the entered price,
                        // and both stop types send price and stop price; other order types leave
                        // Price unset.
                        case (int)Define.N_OrderType.MKTPriceType://市價
                            data.Price = "0";
                            break;
                        case (int)Define.N_OrderType.LMTPriceType://限價
                            data.Price = OrderBoxdata.Price;
                            break;
                        case (int)Define.N_OrderType.StopLMT://停損限價
                            data.Price = OrderBoxdata.Price;
                            data.StopPrice = OrderBoxdata.StopPrice;
                            break;
                        case (int)Define.N_OrderType.StopMKT://停損市價
                            data.Price = OrderBoxdata.Price;
                            data.StopPrice = OrderBoxdata.StopPrice;
                            break;
                        case (int)Define.N_OrderType.MarketCeiling://漲停價
                            data.Price = "0";
                            break;
                    }

                    // The server key item comes from the account map under "BrokerID-AccountID";
                    // an unknown account throws KeyNotFoundException before anything is sent,
                    // ending in the catch below.
                    TWTradeController.TWTradeController.NewOrder2(TradeAPI, (int)TCTradeWrapperAPILib.AdiSingleOrder.ADI_OneSymbolOrder,
                      (data), this.m_dicAccount[OrderBoxdata.BrokerID + "-" + OrderBoxdata.AccountID].GetStringItem("ServerKeyForIceCream"));

                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[Batch New Order] ●[Symbol]" + data.Symbol +
                                                                                      " ●[BrokerID]" + data.BrokerID +
                                                                                      " ●[Account]" + data.Account +
                                                                                      " ●[OrderQty]" + data.OrderQty +
                                                                                      " ●[UserKey1]" + data.UserKey1 +
                                                                                      " ●[UserKey2]" + data.UserKey2 +
                                                                                      " ●[UserKey3]" + data.UserKey3 +
                                                                                      " ●[Side]" + data.Side +
                                                                                      " ●[OrderType]" + data.OrderType +
                                                                                      " ●[PositionEffect]" + data.PositionEffect +
                                                                                      " ●[TimeInForce]" + data.TimeInForce +
                                                                                      " ●[Price]" + data.Price +
                                                                                      " ●[StopPrice]" + data.StopPrice +
                                                                                      " ●[TouchPrice]" + data.TouchPrice +
                                                                                      " ●[TouchField]" + data.TouchField +
                                                                                      " ●[TouchCondition]" + data.TouchCondition +
                                                                                      " ●[GroupType]" + data.GroupType +
                                                                                      " ●[GroupID]" + data.GroupID +
                                                                                      " ●[ExtCommands]" + data.ExtCommands);

                    #endregion
                }

                else if (OrderBoxdata.Symbol.Contains("TC.F2.TWF"))
                {
                    #region 跨價差
                    // Spread confirmation mirrors the single-symbol one, with the session row read
                    // for the spread symbol itself.
                    if (SN_EnableConfirmWindow == "1")
                    {
                        OrderConfirmWindow cw = new OrderConfirmWindow();
                        cw.Owner = Window.GetWindow(this);
                        String SN_strDataName = "Data";
                        String SN_strBtnBS = "N";
                        if (OrderBoxdata.Side == 1)
                        {
                            SN_strDataName = "Buy";
                            SN_strBtnBS = "B";
                            OrderBoxdata.BuySell = Func.GetResource("BraroVan.OrderBox.c01", "buy").ToString();
                        }
                        else if (OrderBoxdata.Side == 2)
                        {
                            SN_strDataName = "Sell";
                            SN_strBtnBS = "S";
                            OrderBoxdata.BuySell = Func.GetResource("BraroVan.OrderBox.c02", "sell").ToString();
                        }
                        String SN_orderType = "none";
                        if ((OrderBoxdata.TimeInForce == "ROD"))
                        {
                            SN_orderType = Func.GetResource("BraroVan.OrderBox.s32", "ROD").ToString();
                        }
                        else if (OrderBoxdata.TimeInForce == "FOK")
                        {
                            SN_orderType = Func.GetResource("BraroVan.OrderBox.s33", "FOK").ToString();
                        }
                        else if (OrderBoxdata.TimeInForce == "IOC")
                        {
                            SN_orderType = Func.GetResource("BraroVan.OrderBox.s34", "IOC").ToString();
                        }
                        cw.SubTitle = Func.GetResource("BraroVan.OrderBox.s11", "Confirm Order").ToString();
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s12", "Contracts").ToString(), OrderBoxdata.Contract, "Header", "Header", "Data", "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s13", "Account").ToString(), selectedAccount.Account, "Header", "Header", "Data", "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s14", "Broker").ToString(), selectedAccount.BrokerName, "Header", "Header", "Data", "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s15", "Exchange").ToString(), OrderBoxdata.Exchange, "Header", "Header", "Data", "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s16", "BuySell").ToString(), OrderBoxdata.BuySell, "Header", "Header", SN_strDataName, "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s17", "OpenClose").ToString(), OrderBoxdata.PositionEffect, "Header", "Header", SN_strDataName, "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s18", "Type").ToString(), OrderBoxdata.OrderType + " / " + SN_orderType, "Header", "Header", SN_strDataName, "Data");
                        if (string.IsNullOrEmpty(OrderBoxdata.ShowStopPrice) == false)
                        {
                            cw.AddData(Func.GetResource("BraroVan.OrderBox.s20", "StopPrice").ToString(), OrderBoxdata.ShowStopPrice, "Header", "Header", "Data", "Data");
                        }
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s19", "Price").ToString(), OrderBoxdata.ShowPrice, "Header", "Header", "Data", "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s21", "Qty").ToString(), OrderBoxdata.Qty.ToString(), "Header", "Header", "Data", "Data");
                        cw.strBtnBS = SN_strBtnBS;
                        cw.FontSize = this.FontSize;
                        cw.dbBtnFontsize = dbBtnFontsize;

                        #region Adjust Size According to text
                        if (OrderBoxdata.Symbol.Contains("TC.F2.TWF"))
                        {
                            String SN_PriceDisplay = "";
                            String SN_CntTime = "";
                            if (this.SymboltoTradeTime.ContainsKey(OrderBoxdata.Symbol) && this.SymboltoQuoteStatus.ContainsKey(OrderBoxdata.Symbol))
                            {
                                string[] strTradingTimeRes = this.SymboltoTradeTime[OrderBoxdata.Symbol].Split(';');
                                string[] strQuoteStatusRes = this.SymboltoQuoteStatus[OrderBoxdata.Symbol].Split(';');
                                SN_CntTime = strQuoteStatusRes[0];
                                if (strQuoteStatusRes[1] == "0")
                                {
                                    SN_PriceDisplay = "";
                                }
                                else if (strQuoteStatusRes[1] == "10" || strQuoteStatusRes[1] == "11")
                                {
                                    SN_PriceDisplay = Func.GetResource("BraroVan.OrderBox.s26", "盤後").ToString();
                                    string[] splitTime = strTradingTimeRes[1].Split('~');
                                    SN_CntTime = SN_CntTime + " " + splitTime[1];
                                }
                                else
                                {
                                    SN_PriceDisplay = Func.GetResource("BraroVan.OrderBox.s25", "一般").ToString();
                                    string[] splitTime = strTradingTimeRes[0].Split('~');
                                    SN_CntTime = SN_CntTime + " " + splitTime[1];
                                }
                            }
                            var SN_TradingTimeInfo = SN_PriceDisplay + "(" + SN_CntTime + ")";
                            cw.AddData(Func.GetResource("BraroVan.OrderBox.s23", "盤別").ToString(), SN_TradingTimeInfo, "Header", "Header", "Data", "Data");
                        }
                        #endregion

                        cw.RecalculateLayout();
                        bool? result = cw.ShowDialog();
                        if (!result.GetValueOrDefault())
                        {
                            return;
                        }
                    }
                    // The spread request adds both leg symbols and both leg sides to the
                    // single-symbol fields.
                    TCTradeWrapperAPILib.NOPFutOpt data = new TCTradeWrapperAPILib.NOPFutOpt();
                    data.Symbol = OrderBoxdata.Symbol;
                    data.SymbolA = OrderBoxdata.Symbol1;
                    data.SymbolB = OrderBoxdata.Symbol2;
                    data.BrokerID = OrderBoxdata.BrokerID;
                    data.Account = OrderBoxdata.AccountID;
                    data.OrderQty = OrderBoxdata.Qty;
                    data.Strategy = "TWBatchOrderBox PlaceOrder";
                    data.UserKey1 = Member.MemberID;
                    data.UserKey3 = "TWBatchOrderBox";
                    data.TimeInForce = (int)OrderBoxdata.nTimeInForce;
                    data.PositionEffect = (int)OrderBoxdata.nPositionEffect;
                    data.OrderType = (int)OrderBoxdata.nOrderType;
                    data.Side = OrderBoxdata.Side;
                    data.Side1 = OrderBoxdata.Side1;
                    data.Side2 = OrderBoxdata.Side2;

                    //委賣單價格代0就是市價
                    switch ((int)OrderBoxdata.nOrderType)
                    {
                        // Only market, limit and MarketCeiling set a price here; stop types leave
                        // Price and StopPrice unset.
                        case (int)Define.N_OrderType.MKTPriceType://市價
                            data.Price = "0";
                            break;
                        case (int)Define.N_OrderType.LMTPriceType://限價
                            data.Price = OrderBoxdata.Price;
                            break;
                        case (int)Define.N_OrderType.MarketCeiling://漲停價
                            data.Price = "0";
                            break;
                    }

                    // Sent as ADI_OneSymbolOrder like the first branch, with the same account-map
                    // lookup.
                    TWTradeController.TWTradeController.NewOrder2(TradeAPI, (int)TCTradeWrapperAPILib.AdiSingleOrder.ADI_OneSymbolOrder,
                     (data), this.m_dicAccount[OrderBoxdata.BrokerID + "-" + OrderBoxdata.AccountID].GetStringItem("ServerKeyForIceCream"));

                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[Batch New Order][F2] ●[Symbol]" + data.Symbol +
                                                                                       " ●[SymbolA]" + data.SymbolA +
                                                                                       " ●[SymbolB]" + data.SymbolB +
                                                                                       " ●[BrokerID]" + data.BrokerID +
                                                                                       " ●[Account]" + data.Account +
                                                                                       " ●[OrderQty]" + data.OrderQty +
                                                                                       " ●[UserKey1]" + data.UserKey1 +
                                                                                       " ●[UserKey2]" + data.UserKey2 +
                                                                                       " ●[UserKey3]" + data.UserKey3 +
                                                                                       " ●[Side]" + data.Side +
                                                                                       " ●[Side1]" + data.Side1 +
                                                                                       " ●[Side2]" + data.Side2 +
                                                                                       " ●[OrderType]" + data.OrderType +
                                                                                       " ●[PositionEffect]" + data.PositionEffect +
                                                                                       " ●[TimeInForce]" + data.TimeInForce +
                                                                                       " ●[Price]" + data.Price +
                                                                                       " ●[StopPrice]" + data.StopPrice +
                                                                                       " ●[TouchPrice]" + data.TouchPrice +
                                                                                       " ●[TouchField]" + data.TouchField +
                                                                                       " ●[TouchCondition]" + data.TouchCondition +
                                                                                       " ●[GroupType]" + data.GroupType +
                                                                                       " ●[GroupID]" + data.GroupID +
                                                                                       " ●[ExtCommands]" + data.ExtCommands);
                    #endregion
                }

                else if (OrderBoxdata.Symbol.Contains("O2"))
                {
                    #region 跨選擇權
                    // Two-leg confirmation: each leg's side sets its own label and style, and the
                    // button style follows leg 2. Only FOK and IOC get a time-in-force label, so
                    // ROD shows "none". The session row always uses leg 1's symbol.
                    if (SN_EnableConfirmWindow == "1")
                    {
                        OrderConfirmWindow cw = new OrderConfirmWindow();
                        cw.Owner = Window.GetWindow(this);
                        String SN_strDataName1 = "Data";
                        String SN_strDataName2 = "Data";
                        String SN_strBtnBS = "N";
                        if (OrderBoxdata.Side1 == 1)
                        {
                            SN_strDataName1 = "Buy";
                            OrderBoxdata.BuySell1 = Func.GetResource("BraroVan.OrderBox.c01", "buy").ToString();
                        }
                        else if (OrderBoxdata.Side1 == 2)
                        {
                            SN_strDataName1 = "Sell";
                            OrderBoxdata.BuySell1 = Func.GetResource("BraroVan.OrderBox.c02", "sell").ToString();
                        }
                        if (OrderBoxdata.Side2 == 1)
                        {
                            SN_strDataName2 = "Buy";
                            SN_strBtnBS = "B";
                            OrderBoxdata.BuySell2 = Func.GetResource("BraroVan.OrderBox.c01", "buy").ToString();
                        }
                        else if (OrderBoxdata.Side2 == 2)
                        {
                            SN_strDataName2 = "Sell";
                            SN_strBtnBS = "S";
                            OrderBoxdata.BuySell2 = Func.GetResource("BraroVan.OrderBox.c02", "sell").ToString();
                        }
                        String SN_orderType = "none";
                        if (OrderBoxdata.TimeInForce == "FOK")
                        {
                            SN_orderType = Func.GetResource("BraroVan.OrderBox.s33", "FOK").ToString();
                        }
                        else if (OrderBoxdata.TimeInForce == "IOC")
                        {
                            SN_orderType = Func.GetResource("BraroVan.OrderBox.s34", "IOC").ToString();
                        }
                        cw.SubTitle = Func.GetResource("BraroVan.OrderBox.s11", "Confirm Order").ToString();
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s12.1", "Contract1").ToString(), OrderBoxdata.Contract1, "Header", "Header", "Data", "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s12.2", "Contract2").ToString(), OrderBoxdata.Contract2, "Header", "Header", "Data", "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s13", "Account").ToString(), selectedAccount.Account, "Header", "Header", "Data", "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s14", "Broker").ToString(), selectedAccount.BrokerName, "Header", "Header", "Data", "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s15", "Exchange").ToString(), OrderBoxdata.Exchange, "Header", "Header", "Data", "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s16.1", "BuySell1").ToString(), OrderBoxdata.BuySell1, "Header", "Header", SN_strDataName1, "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s16.2", "BuySell2").ToString(), OrderBoxdata.BuySell2, "Header", "Header", SN_strDataName2, "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s17", "OpenClose").ToString(), OrderBoxdata.PositionEffect, "Header", "Header", SN_strDataName2, "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s18", "Type").ToString(), OrderBoxdata.OrderType + " / " + SN_orderType, "Header", "Header", SN_strDataName2, "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s19", "Price").ToString(), OrderBoxdata.ShowPrice, "Header", "Header", "Data", "Data");
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s21", "Qty").ToString(), OrderBoxdata.Qty.ToString(), "Header", "Header", "Data", "Data");
                        cw.strBtnBS = SN_strBtnBS;
                        cw.FontSize = this.FontSize;
                        cw.dbBtnFontsize = dbBtnFontsize;
                        #region Adjust Size According to text
                        String SN_PriceDisplay = "";
                        String SN_CntTime = "";
                        if (this.SymboltoTradeTime.ContainsKey(OrderBoxdata.Symbol1) && this.SymboltoQuoteStatus.ContainsKey(OrderBoxdata.Symbol1))
                        {
                            string[] strTradingTimeRes = this.SymboltoTradeTime[OrderBoxdata.Symbol1].Split(';');
                            string[] strQuoteStatusRes = this.SymboltoQuoteStatus[OrderBoxdata.Symbol1].Split(';');
                            SN_CntTime = strQuoteStatusRes[0];
                            if (strQuoteStatusRes[1] == "0")
                            {
                                SN_PriceDisplay = "";
                            }
                            else if (strQuoteStatusRes[1] == "10" || strQuoteStatusRes[1] == "11")
                            {
                                SN_PriceDisplay = Func.GetResource("BraroVan.OrderBox.s26", "盤後").ToString();
                                string[] splitTime = strTradingTimeRes[1].Split('~');
                                SN_CntTime = SN_CntTime + " " + splitTime[1];
                            }
                            else
                            {
                                SN_PriceDisplay = Func.GetResource("BraroVan.OrderBox.s25", "一般").ToString();
                                string[] splitTime = strTradingTimeRes[0].Split('~');
                                SN_CntTime = SN_CntTime + " " + splitTime[1];
                            }
                        }
                        var SN_TradingTimeInfo = SN_PriceDisplay + "(" + SN_CntTime + ")";
                        cw.AddData(Func.GetResource("BraroVan.OrderBox.s23", "盤別").ToString(), SN_TradingTimeInfo, "Header", "Header", "Data", "Data");
                        #endregion
                        cw.RecalculateLayout();
                        bool? result = cw.ShowDialog();
                        if (!result.GetValueOrDefault())
                        {
                            return;
                        }
                    }
                    // Symbol stays empty; the legs travel in SymbolA and SymbolB with Side1 and
                    // Side2, and the order goes as ADI_TwoSymbolsOrder with the same price rule as
                    // the spread branch.
                    TCTradeWrapperAPILib.NOPFutOpt data = (new TCTradeWrapperAPILib.NOPFutOpt());
                    data.Symbol = "";
                    data.SymbolA = OrderBoxdata.Symbol1;
                    data.SymbolB = OrderBoxdata.Symbol2;
                    data.BrokerID = OrderBoxdata.BrokerID;
                    data.Account = OrderBoxdata.AccountID;
                    data.OrderQty = OrderBoxdata.Qty;
                    data.Strategy = "TWBatchOrderBox PlaceOrder";
                    data.UserKey1 = Member.MemberID;
                    data.UserKey3 = "TWBatchOrderBox";
                    data.TimeInForce = (int)OrderBoxdata.nTimeInForce;
                    data.PositionEffect = (int)OrderBoxdata.nPositionEffect;
                    data.OrderType = (int)OrderBoxdata.nOrderType;
                    data.Side1 = OrderBoxdata.Side1;
                    data.Side2 = OrderBoxdata.Side2;
                    data.Synthetic = 0;

                    //委賣單價格代0就是市價
                    switch ((int)OrderBoxdata.nOrderType)
                    {
                        case (int)Define.N_OrderType.MKTPriceType:
                            data.Price = "0";
                            break;
                        case (int)Define.N_OrderType.LMTPriceType:
                            data.Price = OrderBoxdata.Price;
                            break;
                        case (int)Define.N_OrderType.MarketCeiling://漲停價
                            data.Price = "0";
                            break;
                    }

                    TWTradeController.TWTradeController.NewOrder2(TradeAPI, (int)TCTradeWrapperAPILib.AdiSingleOrder.ADI_TwoSymbolsOrder,
                        (data), this.m_dicAccount[OrderBoxdata.BrokerID + "-" + OrderBoxdata.AccountID].GetStringItem("ServerKeyForIceCream"));

                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[Batch New Order][O2] ●[Symbol]" + data.Symbol +
                                                                                      " ●[SymbolA]" + data.SymbolA +
                                                                                      " ●[SymbolB]" + data.SymbolB +
                                                                                      " ●[BrokerID]" + data.BrokerID +
                                                                                      " ●[Account]" + data.Account +
                                                                                      " ●[OrderQty]" + data.OrderQty +
                                                                                      " ●[UserKey1]" + data.UserKey1 +
                                                                                      " ●[UserKey2]" + data.UserKey2 +
                                                                                      " ●[UserKey3]" + data.UserKey3 +
                                                                                      " ●[Side]" + data.Side +
                                                                                      " ●[Side1]" + data.Side1 +
                                                                                      " ●[Side2]" + data.Side2 +
                                                                                      " ●[OrderType]" + data.OrderType +
                                                                                      " ●[PositionEffect]" + data.PositionEffect +
                                                                                      " ●[TimeInForce]" + data.TimeInForce +
                                                                                      " ●[Price]" + data.Price +
                                                                                      " ●[StopPrice]" + data.StopPrice +
                                                                                      " ●[TouchPrice]" + data.TouchPrice +
                                                                                      " ●[TouchField]" + data.TouchField +
                                                                                      " ●[TouchCondition]" + data.TouchCondition +
                                                                                      " ●[GroupType]" + data.GroupType +
                                                                                      " ●[GroupID]" + data.GroupID +
                                                                                      " ●[ExtCommands]" + data.ExtCommands);
                    #endregion
                }
                #endregion
            }
            catch (Exception exception)
            {
                // Logs and shows the message modally; only this order is abandoned.
                Func.SystemLogger(Define.LogStatus.ERROR, exception.Message + System.Environment.NewLine + exception.StackTrace);
                DialogWindow dlg = new DialogWindow();
                dlg.Owner = Window.GetWindow(this);
                dlg.txtBlock1.Text = exception.Message;
                dlg.btn_no.Visibility = Visibility.Hidden;
                dlg.Topmost = true;
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Loads a grid row back into the entry area: selects the row's account, switches to the
        /// row's box tab and lets that box take the row's values. The combined account string
        /// always contains "-", so it is never empty and SetAccount always runs; a row with empty
        /// broker and account sends "-" to the selector.
        /// </summary>
        public void SyncGridOrderData(GridOrderData gData)
        {
            try
            {
                String selectAccount = gData.BrokerID + "-" + gData.AccountID;
                if (string.IsNullOrEmpty(selectAccount) == false)
                {
                    this.m_bIsOrderSelect = true;
                    this.AccountSelector.SetAccount(selectAccount);
                }

                // nOrderBoxType uses the tab index mapping listed at btnSubmit_Click.
                this.TabCtrl_OrderBox.SelectedIndex = gData.nOrderBoxType;
                switch (gData.nOrderBoxType)
                {
                    case 0:
                        FutOrderBox.SyncOrderData(gData);
                        break;
                    case 1:
                        Fut2OrderBox.SyncOrderData(gData);
                        break;
                    case 2:
                        OptOrderBox.SyncOrderData(gData);
                        break;
                    case 3:
                        Opt2OrderBox.SyncOrderData(gData);
                        break;
                    case 4:
                        FutOBOrderBox.SyncOrderData(gData);
                        break;
                }
            }
            catch (Exception exss)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, exss.Message + System.Environment.NewLine + exss.StackTrace);
            }
        }

        /// <summary>
        /// Passes the active box's prepared order and its box index to the selected list's
        /// ModifyOrder; the routing and the null or non-list tab cases are as in btnAddOrder_Click.
        /// </summary>
        private void btnModifyOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OrderDataListCtrl ListControl = ((TabCtrl_OrderDataList.SelectedItem as TabItem).Content as OrderDataListCtrl);
                if (ListControl != null)
                {
                    switch (this.TabCtrl_OrderBox.SelectedIndex)
                    {
                        case 0:
                            if (this.FutOrderBox.PrepareOrder())
                            {
                                ListControl.ModifyOrder(this.FutOrderBox.orderData,0);
                            }
                            break;
                        case 1:
                            if (this.Fut2OrderBox.PrepareOrder())
                            {
                                ListControl.ModifyOrder(this.Fut2OrderBox.orderData, 1);
                            }
                            break;
                        case 2:
                            if (this.OptOrderBox.PrepareOrder())
                            {
                                ListControl.ModifyOrder(this.OptOrderBox.orderData, 2);
                            }
                            break;
                        case 3:
                            if (this.Opt2OrderBox.PrepareOrder())
                            {
                                ListControl.ModifyOrder(this.Opt2OrderBox.orderData, 3);
                            }
                            break;
                        case 4:
                            if (this.FutOBOrderBox.PrepareOrder())
                            {
                                ListControl.ModifyOrder(this.FutOBOrderBox.orderData, 4);
                            }
                            break;
                    }
                }
            }
            catch (Exception exss)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, exss.Message + System.Environment.NewLine + exss.StackTrace);
            }
        }

        /// <summary>
        /// Sends every row of the selected list after one confirmation, with per-order confirmation
        /// turned off; an empty list only shows a notice. The statistics broadcast goes out before
        /// any check, so it is sent even when nothing is submitted.
        /// </summary>
        private void btnSubmitAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SendMessage(this, Define.MessageType.BroadCast, "SubmitAllButton", "DockTrader_WidgetStatistics");
                OrderDataListCtrl ListControl = ((TabCtrl_OrderDataList.SelectedItem as TabItem).Content as OrderDataListCtrl);
                if (ListControl != null)
                {
                    DialogWindow popupWindow = new DialogWindow();
                    popupWindow.Owner = Window.GetWindow(this);
                    if (ListControl.GridData.Count == 0)
                    {
                        popupWindow.txtBlock1.Text = Func.GetResource("TWBatchOrderBox.Warning.k11", "委托匣內沒有委托!")?.ToString();
                        popupWindow.checkBox.Visibility = Visibility.Hidden;
                        popupWindow.btn_no.Visibility = Visibility.Hidden;
                        popupWindow.Topmost = true;
                        popupWindow.ShowDialog();
                        return;
                    }
                    popupWindow.txtBlock1.Text = Func.GetResource("TWBatchOrderBox.Warning.k08", "全部傳送？")?.ToString();
                    popupWindow.checkBox.Visibility = Visibility.Hidden;
                    popupWindow.Topmost = true;
                    if (popupWindow.ShowDialog() == true)
                    {
                        foreach(GridOrderData OrderBoxdata in ListControl.GridData)
                        {
                            PlaceFutureOptionOrder(OrderBoxdata, false);
                        }
                    }
                }
            }
            catch (Exception exss)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, exss.Message + System.Environment.NewLine + exss.StackTrace);
            }
        }

        /// <summary>
        /// Sends only checked rows after one confirmation. With none checked it explains whether
        /// the list is empty or nothing is selected, and sends nothing.
        /// </summary>
        private void btnSubmitSelected_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SendMessage(this, Define.MessageType.BroadCast, "SubmitSelectedButton", "DockTrader_WidgetStatistics");
                OrderDataListCtrl ListControl = ((TabCtrl_OrderDataList.SelectedItem as TabItem).Content as OrderDataListCtrl);
                if (ListControl != null)
                {
                    DialogWindow popupWindow = new DialogWindow();
                    popupWindow.Owner = Window.GetWindow(this);
                    bool isSelect = false;
                    foreach (GridOrderData OrderBoxdata in ListControl.GridData)
                    {
                        if (OrderBoxdata.bChecked == true)
                        {
                            isSelect = true;
                            break;
                        }
                    }
                    if (isSelect == false)
                    {
                        if (ListControl.GridData.Count == 0)
                        {
                            popupWindow.txtBlock1.Text = Func.GetResource("TWBatchOrderBox.Warning.k11", "委托匣內沒有委托!")?.ToString();
                        }
                        else
                        {
                            popupWindow.txtBlock1.Text = Func.GetResource("TWBatchOrderBox.Warning.k10", "請先選取要傳送的委託指令!")?.ToString();
                        }
                        popupWindow.checkBox.Visibility = Visibility.Hidden;
                        popupWindow.btn_no.Visibility = Visibility.Hidden;
                        popupWindow.Topmost = true;
                        popupWindow.ShowDialog();
                        return;
                    }
                    popupWindow.txtBlock1.Text = Func.GetResource("TWBatchOrderBox.Warning.k09", "選取傳送？")?.ToString();
                    popupWindow.checkBox.Visibility = Visibility.Hidden;
                    popupWindow.Topmost = true;
                    if (popupWindow.ShowDialog() == true)
                    {
                        foreach (GridOrderData OrderBoxdata in ListControl.GridData)
                        {
                            if (OrderBoxdata.bChecked == true)
                            {
                                PlaceFutureOptionOrder(OrderBoxdata, false);
                            }
                        }
                    }
                }
            }
            catch (Exception exss)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, exss.Message + System.Environment.NewLine + exss.StackTrace);
            }
        }

        /// <summary>
        /// Clears every row of the selected list; the click already runs on the UI thread, so
        /// Invoke runs the clear synchronously. A null SelectedItem throws into the catch.
        /// </summary>
        private void BtnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TabItem titem = TabCtrl_OrderDataList.SelectedItem as TabItem;
                OrderDataListCtrl DataCtrl = titem.Content as OrderDataListCtrl;
                if (DataCtrl != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        DataCtrl.GridData.Clear();
                    }));
                }
            }
            catch (Exception exss)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, exss.Message + System.Environment.NewLine + exss.StackTrace);
            }
        }

        /// <summary>
        /// Applies the selector's mask: a known mask fills orderData and selectedAccount from
        /// m_dicAccount, e.g. "B1-77" gives Account "B1-77", AccountID "77" and the stored
        /// BrokerID; an empty or unknown mask clears them. Either way the mask is kept for dock
        /// comparisons and for reapplying after the next account update, and all five boxes are
        /// resynced.
        /// </summary>
        private void AccountSelector_OnAccountChanged(string AccMask)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.INFO, "[AccountSelector_OnAccountChanged] : " + AccMask);
                if (!string.IsNullOrEmpty(AccMask) 
                    && this.m_dicAccount.ContainsKey(AccMask))
                {
                    TCTradeWrapperAPILib.ADIAccount selectAccount = this.m_dicAccount[AccMask];
                    if (selectAccount != null)
                    {
                        this.selectedAccount = selectAccount;
                        this.orderData.Account = selectAccount.BrokerID + "-" + selectAccount.Account;
                        this.orderData.AccountID = this.selectedAccount.Account;
                        this.orderData.AccountName = this.selectedAccount.AccountName;
                        this.orderData.BrokerID = this.selectedAccount.BrokerID;
                    }
                }
                else
                {
                    this.selectedAccount = null;
                    this.orderData.Account = "";
                    this.orderData.AccountID = "";
                    this.orderData.AccountName = "";
                    this.orderData.BrokerID = "";
                }
                this.strDockAccount = AccMask;
                this.m_strFilterAccMask = AccMask;

                this.FutOrderBox.SyncAccount(this.orderData);
                this.FutOBOrderBox.SyncAccount(this.orderData);
                this.OptOrderBox.SyncAccount(this.orderData);
                this.Fut2OrderBox.SyncAccount(this.orderData);
                this.Opt2OrderBox.SyncAccount(this.orderData);
            }
            catch (Exception exss)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, exss.Message + System.Environment.NewLine + exss.StackTrace);
            }
        }
    }
}
