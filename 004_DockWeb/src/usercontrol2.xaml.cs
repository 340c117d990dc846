/*
 * Shows a web page in a WPF WebBrowser for the trading account currently selected in the host. On
 * first load the control registers for account messages, asks for the selected account and starts
 * a background thread that opens the trade connection and requests the account list. Account
 * updates fill accountMap. ParseTag then takes the account's password from dict_account2pwd or
 * sends a GeneralQuery, whose reply is cached and passed to SetLink. SetLink fills a post-data
 * template from resources and navigates on the UI thread, and the static fields are shared by
 * every instance of the control.
 */
using I4Framework;
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using TCTradeWrapperAPILib;

namespace DockWeb
{
    /// <summary>
    /// UserControl2.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl2 : UserControl
    {
        /// <summary>
        /// Shared by all instances. It keeps its previous value when a requested account is not yet
        /// in accountMap.
        /// </summary>
        public static ADIAccount selectedAccount = null;
        /// <summary>
        /// Filled only by TradeAPI_OnAccountUpdate. Lookups use the raw message string, so a
        /// message must carry the same BrokerID-Account form to match.
        /// </summary>
        public static ConcurrentDictionary<string /* Brokerid + "-" + Account */ , ADIAccount> accountMap = new ConcurrentDictionary<string, ADIAccount>();
        /// <summary>
        /// Keyed by selectedAccount.Account, the same key ParseTag looks up. It is written from
        /// trade API callbacks and cleared on the dispatcher.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> dict_account2pwd = new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>
        /// Acts only once the control has a document, so before the first navigation the provider
        /// cast yields null and nothing happens; this is why it is called from Navigated.
        /// </summary>
        public static void SetSilent(WebBrowser browser, bool silent)
        {
            if (browser == null)
                throw new ArgumentNullException("browser");

            // get an IWebBrowser2 from the document
            IOleServiceProvider sp = browser.Document as IOleServiceProvider;
            if (sp != null)
            {
                // These are the COM interface IDs named by the variables; QueryService is asked
                // for the IWebBrowser2 behind the document.
                Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

                object webBrowser;
                // The HRESULT is ignored, so the null check on the out object is the only test of
                // success.
                sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out webBrowser);
                if (webBrowser != null)
                {
                    // Sets the Silent property through late-bound dispatch, which suppresses the
                    // browser's dialogs such as script error prompts.
                    webBrowser.GetType().InvokeMember("Silent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty, null, webBrowser, new object[] { silent });
                }
            }
        }

        #region Windows API
        /// <summary>
        /// PreserveSig makes QueryService return its HRESULT instead of throwing on failure.
        /// </summary>
        [ComImport]
        [Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IOleServiceProvider
        {
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid,
            [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }
        #endregion
        /// <summary>
        /// Set on the first Loaded, because WPF can raise Loaded again each time the control is
        /// re-attached.
        /// </summary>
        private bool IsFirstload = false;
        /// <summary>
        /// Last account string received by message, compared before acting so that repeating the
        /// same account sends no second query or navigation.
        /// </summary>
        private string strCurAccount = "";
        /// <summary>
        /// Copy of Tag in the form "1:name". Only a first part of "1" leads to a query or a link.
        /// </summary>
        private string strTag = "";

        /// <summary>
        /// Stays null until the background thread connects. A ParseTag call before then throws
        /// inside its try and is only logged.
        /// </summary>
        public CTCTradeAPIEx TradeAPI = null;
        public UserControl2()
        {
            InitializeComponent();
            var appName = System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".exe";
            // The value is stored under the executable name, so it applies to every WebBrowser
            // control in a process with that name.
            SetIE11KeyforWebBrowserControl(appName);
        }

        public void SetIE11KeyforWebBrowserControl(string appName)
        {
            Microsoft.Win32.RegistryKey Regkey = null;
            try
            {
                // Both branches open the same per-user key. OpenSubKey returns null when the key
                // is absent, and nothing here creates it.
                if (Environment.Is64BitProcess == true)
                {
                    Regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\" + "Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                }
                else
                {
                    Regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\" + "Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                }

                if (Regkey == null)
                {
                    System.Diagnostics.Debug.WriteLine("Could not open registry key to set IE11 for browser control");
                    return;
                }

                // The value 11001 is written as a DWORD and read straight back. A mismatch is only
                // logged.
                Regkey.SetValue(appName, 11001, Microsoft.Win32.RegistryValueKind.DWord);
                var value = (int)Regkey.GetValue(appName);

                if (value != 11001)
                    System.Diagnostics.Debug.WriteLine("Key already set to a different value ({0}), overwriting.", value);

            }

            finally
            {
                // Closing in finally releases the handle even when SetValue or the int cast of the
                // read-back throws.
                if (Regkey != null)
                    Regkey.Close();
            }
        }

        private void MyWebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            SetSilent(MyWebBrowser, true);
        }

        private void MyWebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void MyWebBrowser_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsFirstload == false)
            {
                IsFirstload = true;

                // Tag must be set before the control loads, or ToString throws here.
                strTag = this.Tag.ToString();
                Func.RegisterMessage(this, "DockTrader_ChangeAccount");
                Func.RegisterMessage(this, "DockTrader_SelectedAccount");
                // The reply arrives as a DockTrader_SelectedAccount message handled in
                // OnFrameworkMessageEx.
                Func.SendMessage(this, Define.MessageType.REQUEST, null, "DockTrader_RequestSelectedAccount");

                // The connection is opened off the UI thread, so every trade API handler below may
                // run on a thread other than the dispatcher's.
                var thread = new Thread(() =>
                {
                    InitTradeAPI();
                });
                thread.Start();
            }
        }

        /// <summary>
        /// 建立交易連線: the account list and the account password query come through it
        /// </summary>
        private void InitTradeAPI()
        {
            try
            {
                // On a null connection no handlers are attached and no account list is requested,
                // so accountMap stays empty.
                TradeAPI = TCoreAPI.Trade.GetConnection(null);
                if (TradeAPI == null)
                    return;
                TradeAPI.OnCommandMsg += TradeAPI_OnCommandMsg;
                TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                TradeAPI.OnGeneralQueryReturn += TradeAPI_OnGeneralQueryReturn;
                // Asks for the account list; the result comes back through
                // TradeAPI_OnAccountUpdate.
                TradeAPI.UpdateAccount1((int)AdiGetData.ADI_GetAccount, 0, "");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Deferred to idle priority so Parent can be checked after the visual tree
                // settles. If the control has been re-parented by then, nothing is torn down.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        if (this.Parent == null)
                        {
                            // Handlers are detached before Dispose. Once MyWebBrowser is null, any
                            // navigation queued by SetLink skips it.
                            this.MyWebBrowser.Loaded -= MyWebBrowser_Loaded;
                            this.MyWebBrowser.Navigated -= MyWebBrowser_Navigated;

                            this.RemoveLogicalChild(this.MyWebBrowser);
                            this.MyWebBrowser.Dispose();
                            this.MyWebBrowser = null;

                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => GC.WaitForFullGCComplete()));

                            // These maps are static, so clearing them also empties the caches of
                            // every other instance.
                            dict_account2pwd.Clear();
                            accountMap.Clear();

                            // Forces a full collection after the browser and cached accounts have
                            // been dropped.
                            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // A null Group throws here and is caught and logged.
                switch (Group.ToString())
                {
                    case "DockTrader_ChangeAccount":
                        string account = MsgData as string;
                        if (!String.IsNullOrEmpty(account))
                        {
                            if (strCurAccount != account)
                            {
                                strCurAccount = account;
                                // If the account list has not arrived yet, selectedAccount keeps
                                // its old value. TradeAPI_OnAccountUpdate re-resolves
                                // strCurAccount once the list arrives.
                                if (accountMap.ContainsKey(account))
                                {
                                    var acc = accountMap[account];
                                    if (acc != null)
                                        selectedAccount = acc;
                                }
                                ParseTag();
                            }
                        }
                        break;
                    case "DockTrader_SelectedAccount":
                        // Unregistered on first delivery, so only the answer to the request sent
                        // at load is handled; later changes come through DockTrader_ChangeAccount.
                        Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");
                        string account_selected = MsgData as string;
                        if (!String.IsNullOrEmpty(account_selected))
                        {
                            if (strCurAccount != account_selected)
                            {
                                strCurAccount = account_selected;
                                if (accountMap.ContainsKey(account_selected))
                                {
                                    var acc = accountMap[account_selected];
                                    if (acc != null)
                                        selectedAccount = acc;
                                }
                                ParseTag();
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // For message type 2 with code 0, both caches are cleared on the UI thread.
            if (MsgType == 2)
            {
                switch (MsgCode)
                {
                    case 0:
                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                // Locks accountMap itself; no other code in this class takes this
                                // lock.
                                lock (accountMap)
                                {
                                    accountMap.Clear();
                                }

                                dict_account2pwd.Clear();
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                        break;
                }
            }
        }

        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            if (dataType == 1)
            {
                try
                {
                    switch (dataType)
                    {
                        case 1:
                            // The map is rebuilt from scratch on every update. Entries whose
                            // GetAccountData result code is not 1 are skipped.
                            accountMap.Clear();
                            Func.SystemLogger(Define.LogStatus.INFO, this, "[DockWeb][TradeAPI_OnAccountUpdate] itemCount=" + itemCount.ToString());

                            for (int index = 0; index < itemCount; ++index)
                            {
                                ADIAccount adiAcc = new ADIAccount();
                                int rcode = TradeAPI.GetAccountData(dataType, index, "", adiAcc);

                                if (rcode != 1)
                                {
                                    continue;
                                }

                                // Example: BrokerID "B1" and Account "A-2" give the key "B1-A-2".
                                // A duplicate key overwrites the earlier entry.
                                accountMap[adiAcc.BrokerID + "-" + adiAcc.Account] = adiAcc;
                                Func.SystemLogger(Define.LogStatus.INFO, this, "[TWAlertOrder][TradeAPI_OnAccountUpdate] account = " + adiAcc.Account);
                            }

                            // Re-applies the last received account against the fresh list, so an
                            // account message that arrived before the list still takes effect.
                            if (!String.IsNullOrEmpty(strCurAccount))
                            {
                                if (accountMap.ContainsKey(strCurAccount))
                                {
                                    var acc = accountMap[strCurAccount];
                                    if (acc != null)
                                        selectedAccount = acc;
                                }
                                ParseTag();
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }

        private void TradeAPI_OnGeneralQueryReturn(int lIndex, string strQueryName, ref object varQueryResult)
        {
            try
            {
                // ParseTag sends its query with this.GetHashCode() as the index. Other instances
                // sharing the connection therefore ignore replies to queries they did not send.
                if (lIndex == this.GetHashCode() && strQueryName == "QueryAccountDataPwd" && varQueryResult != null)
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, " [GeneralQueryReturn] Index = " + lIndex.ToString() + "strQueryName = " + strQueryName);

                    // Example: "ACCOUNT_MASK=X&Pwd=Y" splits into two parts. The offsets 13 and 4
                    // are the lengths of "ACCOUNT_MASK=" and "Pwd=", giving account "X" and
                    // password "Y".
                    string[] Qdata = varQueryResult.ToString().Split('&');

                    string account = "";
                    string password = "";
                    foreach (var qD in Qdata)
                    {
                        int indx = qD.ToString().IndexOf("ACCOUNT_MASK=");
                        if (indx > -1)
                        {
                            account = qD.ToString().Substring(indx + 13);
                        }
                        else
                        {
                            indx = qD.ToString().IndexOf("Pwd=");
                            if (indx > -1)
                            {
                                password = qD.ToString().Substring(indx + 4);
                            }
                        }
                    }

                    // The password is cached only when both fields were found; otherwise nothing
                    // is stored and no link is set.
                    if (!String.IsNullOrEmpty(password) && !String.IsNullOrEmpty(account))
                    {
                        dict_account2pwd[account] = password;

                        // Navigates only if the reply is still for the current account, so a reply
                        // for an account the user has since left is cached but not shown.
                        if (account == selectedAccount.Account)
                            SetLink(password);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ParseTag()
        {
            try
            {
                // Example: Tag "1:Report" gives tags[0] "1" and tags[1] "Report". A Tag without
                // ':' or with another first part does nothing.
                string[] tags = strTag.Split(':');
                if (tags.Length > 1)
                {
                    if (tags[0] == "1")
                    {
                        if (selectedAccount == null)
                            return;

                        // A cached password navigates at once. Otherwise the query reply later
                        // reaches SetLink through TradeAPI_OnGeneralQueryReturn.
                        if (dict_account2pwd.ContainsKey(selectedAccount.Account))
                        {
                            SetLink(dict_account2pwd[selectedAccount.Account]);
                        }
                        else
                        {
                            string strSearch = string.Format("ROC_ID={0}&Account={1}&BrokerID={2}", selectedAccount.LoginID, selectedAccount.Account, selectedAccount.BrokerID);
                            TradeAPI.GeneralQuery(this.GetHashCode(), "QueryAccountDataPwd", strSearch, 1, selectedAccount.Account);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void SetLink(string strPassword)
        {
            try
            {
                string strLink = "";
                string[] tags = strTag.Split(':');
                if (tags.Length > 1)
                {
                    if (tags[0] == "1")
                    {
                        // Reads the resources "<name>.URL" and "<name>.PostData", for example
                        // "Report.URL" for Tag "1:Report".
                        string strUrl = Func.GetResource(tags[1] + ".URL", null) as string;
                        string strPostData = Func.GetResource(tags[1] + ".PostData", null) as string;

                        // Example: account "123-4567" fills %BRANCH% with "123" and %ACCOUNT% with
                        // "4567". Without a '-' both placeholders are left unchanged.
                        string[] acnt = selectedAccount.Account.Split('-');
                        if (acnt.Length > 1)
                        {
                            strPostData = strPostData.Replace("%BRANCH%", acnt[0]);
                            strPostData = strPostData.Replace("%ACCOUNT%", acnt[1]);
                        }
                        strPostData = strPostData.Replace("%CUST_PWD%", strPassword);
                        // The post data is appended as a query string, so the browser issues a GET
                        // with these values in the URL.
                        strLink = strUrl + "?" + strPostData;
                    }
                }

                // Navigation is marshalled to the UI thread because callers include trade API
                // callbacks. When the Tag check fails, strLink stays empty.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    if (MyWebBrowser != null)
                        MyWebBrowser.Navigate(strLink);
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
