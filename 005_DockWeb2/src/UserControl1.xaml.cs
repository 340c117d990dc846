/*
 * A WPF user control that shows a trading account's web page in an embedded Chromium browser
 * (cefBrowser). On first load it registers for account messages, restores the last account from
 * the parent Grid or the ini file, and starts a background thread that connects to the trade API.
 * The account-list callback fills the shared account map, picks the remembered account and calls
 * ParseTag. ParseTag either uses a cached password or sends QueryAccountDataPwd, whose reply is
 * handled in TradeAPI_OnGeneralQueryReturn. Both paths end in SetLink, which builds the URL from
 * the Tag prefix and sets the browser address on the dispatcher. Selector changes save the choice
 * and run ParseTag again.
 */
using CefSharp;
using CefSharp.Wpf;
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;
using TCTradeWrapperAPILib;
using TWAccountSelector;

namespace DockWeb2
{
    /// <summary>
    /// UserControl1.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Guards UserControl_Loaded so the setup runs only on the first Loaded event, since WPF
        /// can raise Loaded more than once for the same control.
        /// </summary>
        private bool IsFirstload;
        /// <summary>
        /// COM service-provider interface used to reach the hosting browser object behind a
        /// WebBrowser's document.
        /// </summary>
        [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IOleServiceProvider
        {
            /// <summary>
            /// PreserveSig returns the HRESULT as an int instead of throwing; SetSilent ignores it
            /// and checks the out object for null instead.
            /// </summary>
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid, [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }

        /// <summary>
        /// Reaches the underlying browser of a WPF WebBrowser through IOleServiceProvider and sets
        /// its Silent property; if the document does not expose that interface, or the service
        /// query yields null, nothing is changed.
        /// </summary>
        public static void SetSilent(WebBrowser browser, bool silent)
        {
            if (browser == null)
                throw new ArgumentNullException("browser");

            IOleServiceProvider sp = browser.Document as IOleServiceProvider;
            if (sp != null)
            {
                Guid IID_IWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
                Guid IID_IWebBrowser2 = new Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E");

                object webBrowser;
                sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out webBrowser);
                if (webBrowser != null)
                {
                    // PutDispProperty sets the property by late-bound IDispatch, since no typed
                    // interface for the browser object is declared here.
                    webBrowser.GetType().InvokeMember("Silent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty, null, webBrowser, new object[] { silent });
                }
            }
        }

        // 主帳號
        string strCurAccount = "";
        /// <summary>
        /// Read from Tag at first load; ParseTag and SetLink split it on ':' and act only when the
        /// first part is "1", using the second part as a key prefix. For example, Tag "1:Foo" gives
        /// the keys "Foo.URL" and "Foo.PostData".
        /// </summary>
        string strTag = "";
        // 一些設定儲存檔
        string m_strUserSettingFile = Prop.AppRootPath + @"UserSetting.ini";
        /// <summary>
        /// These fields are static, so every instance shares the selected account, the account map
        /// and the password caches; clearing them in one instance clears them for all.
        /// </summary>
        public static ADIAccount selectedAccount = null;
        /// <summary>
        /// Keys are "BrokerID-Account" as built in TradeAPI_OnAccountUpdate; strCurAccount and
        /// selector masks are looked up against them.
        /// </summary>
        public static ConcurrentDictionary<string, ADIAccount> accountMap = new ConcurrentDictionary<string, ADIAccount>();
        /// <summary>
        /// Password cache keyed by ADIAccount.Account, filled from QueryAccountDataPwd replies so
        /// ParseTag can skip the query when an account is selected again.
        /// </summary>
        public static Dictionary<string, string> dict_account2pwd = new Dictionary<string, string>();
        /// <summary>
        /// Holds the MeEncode value from the same reply, under the same key as dict_account2pwd;
        /// the two are always written together.
        /// </summary>
        private static Dictionary<string, string> dict_account2pwdEncode = new Dictionary<string, string>();

        /// <summary>
        /// Null until InitTradeAPI runs on its background thread, and stays null if
        /// Trade.GetConnection returns null.
        /// </summary>
        public CTCTradeAPIEx TradeAPI;

        public UserControl1()
        {
            InitializeComponent();

            string appName = Process.GetCurrentProcess().ProcessName + ".exe";
            // The running executable's file name is the value name the emulation setting is stored
            // under.
            SetIE11KeyforWebBrowserControl(appName);

        }

        /// <summary>
        /// Writes a DWORD for appName under the current user's FEATURE_BROWSER_EMULATION key. If
        /// the key does not exist it returns without creating it. The key is opened writable, and
        /// finally closes it on every path, exceptions included.
        /// </summary>
        public void SetIE11KeyforWebBrowserControl(string appName)
        {
            RegistryKey Key = null;

            try
            {
                if (Environment.Is64BitProcess)
                {
                    Key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                }
                else
                {
                    Key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                }
                // OpenSubKey returns null for a missing key.
                if (Key == null) return;
                Key.SetValue(appName, 11001, RegistryValueKind.DWord);

                int value = (int)Key.GetValue(appName);

            }
            finally
            {
                Key?.Close();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsFirstload)
            {
                IsFirstload = true;

                // A null Tag throws here.
                strTag = Tag.ToString();
                // Both messages are registered before the request below, so the reply to
                // DockTrader_RequestSelectedAccount can reach OnFrameworkMessageEx.
                I4Framework.Func.RegisterMessage(this, "DockTrader_ChangeAccount");
                I4Framework.Func.RegisterMessage(this, "DockTrader_SelectedAccount");
                I4Framework.Func.SendMessage(this, MessageType.SendCenter, null, "DockTrader_RequestSelectedAccount");

                // 上次紀錄的帳號
                string curAcc = "";
                // A non-blank string DataContext on a parent Grid wins. Otherwise the account
                // saved under DockWeb/DockWeb_AccountSelector in the ini file is used. Without a
                // Grid parent curAcc stays empty.
                if (Parent != null && Parent is Grid)
                {
                    string strGroup = (Parent as Grid).DataContext as string;

                    if (string.IsNullOrWhiteSpace(strGroup))
                    {
                        if (File.Exists(m_strUserSettingFile))
                            curAcc = Util.ReadString("DockWeb", "DockWeb_AccountSelector", "", m_strUserSettingFile, "utf-8", 1024);
                    }
                    else
                        curAcc = strGroup;
                }

                strCurAccount = curAcc;
                AccountSelector.SetAccount(curAcc);

                // Connecting runs off the UI thread; later callbacks reach the UI only through
                // Dispatcher.BeginInvoke.
                new Thread(() =>
                {
                    string ip = GetMacAddress();
                    InitTradeAPI();
                }).Start();
            }
        }

        /// <summary>
        /// 建立交易連線: the account list and the account password query come through it
        /// </summary>
        private void InitTradeAPI()
        {
            try
            {
                // Any exception is shown through SystemLogger with MsgBox status instead of
                // propagating out of the thread.
                TradeAPI = Trade.GetConnection(null);
                if (TradeAPI == null)
                    return;
                // Handlers are attached before UpdateAccount1 so its account-list reply reaches
                // TradeAPI_OnAccountUpdate.
                TradeAPI.OnCommandMsg += TradeAPI_OnCommandMsg;
                TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                TradeAPI.OnGeneralQueryReturn += TradeAPI_OnGeneralQueryReturn;
                TradeAPI.UpdateAccount1((int)AdiGetData.ADI_GetAccount, 0, "");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.MsgBox, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Cleanup is deferred to a ContextIdle callback and runs only if Parent is still null
        /// then, so a control that is unloaded and re-parented in the same pass keeps its browser.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        if (Parent == null)
                        {
                            cefBrowser.Dispose();
                            // Cef.Shutdown is queued for a later dispatcher turn, after the
                            // browser has been disposed.
                            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(Cef.Shutdown));

                            // Clearing the static caches affects every instance of the control.
                            dict_account2pwd.Clear();
                            dict_account2pwdEncode.Clear();
                            accountMap.Clear();
                            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.MsgBox, this, ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.MsgBox, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Called by I4Framework for the groups registered in UserControl_Loaded; Group carries the
        /// message name and MsgData the account mask.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                string strGroup = Group.ToString();

                // Only the selector is updated here; selection effects follow when the selector
                // raises OnAccountChanged.
                if (strGroup == "DockTrader_ChangeAccount")
                {
                    if (!string.IsNullOrEmpty(MsgData as string))
                        AccountSelector.SetAccount(MsgData as string);
                }
                else if (strGroup == "DockTrader_SelectedAccount")
                {
                    // DockTrader 已進行登入動作後的帳號選取通知;
                    Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");
                    // Registration for this group was dropped just above, so only the first
                    // selected-account notice is applied, even when its payload is empty.
                    if (!string.IsNullOrEmpty(MsgData as string))
                        AccountSelector.SetAccount(MsgData as string);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.MsgBox, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only the pair MsgType 2, MsgCode 0 triggers a reset of the account map and both password
        /// caches; other messages are ignored.
        /// </summary>
        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == 2 && MsgCode == 0)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    try
                    {
                        lock (accountMap) {
                            accountMap.Clear();
                        }
                        dict_account2pwd.Clear();
                        dict_account2pwdEncode.Clear();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.MsgBox, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
        }

        /// <summary>
        /// Runs on the trade API's callback thread. For dataType 1 it rebuilds accountMap by
        /// fetching each of the itemCount entries by index. Entries for which GetAccountData does
        /// not return 1 are skipped.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            if (dataType == 1)
            {
                try
                {
                    if (dataType == 1)
                    {
                        accountMap.Clear();

                        Func.SystemLogger(LogStatus.Info, this, "[DockWeb][TradeAPI_OnAccountUpdate] itemCount=" + itemCount.ToString());
                        for (int i = 0; i < itemCount; i++)
                        {
                            ADIAccount pAcc = new ADIAccount();
                            if (TradeAPI.GetAccountData(dataType, i, "", pAcc) == 1)
                            {
                                // Example: BrokerID "9A00" and Account "123" give key "9A00-123";
                                // a repeated key overwrites the earlier entry.
                                accountMap[pAcc.BrokerID + "-" + pAcc.Account] = pAcc;
                                Func.SystemLogger(LogStatus.Info, this, "[TWAlertOrder][TradeAPI_OnAccountUpdate] account = " + pAcc.Account);
                            }
                        }
                        // The remembered account becomes selectedAccount only if it is in the map.
                        // ParseTag still runs when it is missing, using whatever selectedAccount
                        // already holds.
                        if (!string.IsNullOrEmpty(strCurAccount))
                        {
                            {
                                if (accountMap.ContainsKey(strCurAccount))
                                {
                                    ADIAccount pAcc = accountMap[strCurAccount];
                                    if (pAcc != null)
                                        selectedAccount = pAcc;
                                }
                            }

                            ParseTag();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.MsgBox, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

            }
        }

        private void TradeAPI_OnGeneralQueryReturn(int lIndex, string strQueryName, ref object varQueryResult)
        {
            try
            {
                // Only replies to this instance's own request are handled, matched by the
                // GetHashCode index that ParseTag passed to GeneralQuery.
                if (lIndex == this.GetHashCode() && strQueryName == "QueryAccountDataPwd" && varQueryResult != null)
                {
                    Func.SystemLogger(LogStatus.Info, this, " [GeneralQueryReturn] Index=" + lIndex.ToString() + " strQueryName=" + strQueryName);

                    // The result is '&'-separated key=value parts. For example,
                    // "ACCOUNT_MASK=9A00-123&Pwd=abc&MeEncode=xyz" yields account "9A00-123", pwd
                    // "abc" and pwdModEncode "xyz".
                    string[] strParams = varQueryResult.ToString().Split('&');
                    string account = "";
                    string pwd = "";
                    string pwdModEncode = "";
                    foreach (string strTemp in strParams)
                    {
                        int index = -1;
                        // The offsets 13 and 4 are the lengths of "ACCOUNT_MASK=" and "Pwd=", so
                        // each value is the text after its key.
                        index = strTemp.ToString().IndexOf("ACCOUNT_MASK=");
                        if (index > -1)
                        {
                            // 這個是主帳號
                            account = strTemp.ToString().Substring(index + 13);
                        }
                        index = strTemp.ToString().IndexOf("Pwd=");
                        if (index > -1)
                        {
                            pwd = strTemp.ToString().Substring(index + 4);
                        }
                        index = strTemp.ToString().IndexOf("MeEncode=");
                        if (index > -1)
                        {
                            // This removes the key text wherever it occurs instead of taking the
                            // text after it.
                            pwdModEncode = strTemp.ToString().Replace("MeEncode=", "");
                        }
                    }

                    // Both account and password must be present to cache and load; otherwise the
                    // querying text is swapped for the error text.
                    if (!string.IsNullOrEmpty(pwd) && !string.IsNullOrEmpty(account))
                    {
                        dict_account2pwd[account] = pwd;
                        dict_account2pwdEncode[account] = pwdModEncode;
                        // The page is loaded only when the reply is for the currently selected
                        // account; replies for other accounts are just cached.
                        if (account == selectedAccount.Account)
                        {
                            SetLink(pwd, pwdModEncode);
                        }
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            text_query.Visibility = Visibility.Collapsed;
                            text_error.Visibility = Visibility.Visible;
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.MsgBox, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Loads the page for selectedAccount. With a cached password it calls SetLink at once.
        /// Otherwise it shows the querying message and sends QueryAccountDataPwd, and the reply
        /// completes the load in TradeAPI_OnGeneralQueryReturn.
        /// </summary>
        private void ParseTag()
        {
            try
            {
                // 現在只會用到1 ，如果有其他連結，可在此作更改
                string[] strAttr = strTag.Split(':');
                // A Tag without ':' or with a first part other than "1" makes this a no-op.
                if (strAttr.Length > 1 && "1" == strAttr[0])
                {
                    if (selectedAccount == null)
                        return;

                    if (dict_account2pwd.ContainsKey(selectedAccount.Account))
                        SetLink(dict_account2pwd[selectedAccount.Account], dict_account2pwdEncode.ContainsKey(selectedAccount.Account) ? dict_account2pwdEncode[selectedAccount.Account] : "");
                    else
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            text_query.Visibility = Visibility.Visible;
                            text_error.Visibility = Visibility.Collapsed;
                            border_msg.Visibility = Visibility.Visible;
                        }));

                        // Example: LoginID "A1", Account "123" and BrokerID "9A00" give
                        // "ROC_ID=A1&Account=123&BrokerID=9A00".
                        string strParams = string.Format("ROC_ID={0}&Account={1}&BrokerID={2}", selectedAccount.LoginID, selectedAccount.Account, selectedAccount.BrokerID);

                        // The hash code is the request index, so the reply handler can pick out
                        // this instance's replies on the shared connection.
                        TradeAPI.GeneralQuery(this.GetHashCode(), "QueryAccountDataPwd", strParams, 1, selectedAccount.Account);
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.MsgBox, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Takes the URL from app global data under "&lt;prefix&gt;.URL", falling back to the
        /// resource of that name, and fills its bracketed placeholders. If a
        /// "&lt;prefix&gt;.PostData" resource exists, its %...% placeholders are filled and it is
        /// appended as a query string. The result is then set as cefBrowser's address.
        /// </summary>
        private void SetLink(string strPassword, string strPasswordMeEncode)
        {
            string strLink;
            try
            {
                strLink = "";

                string[] strAttr = strTag.Split(':');
                // When this check fails strLink stays empty, and the browser is still given that
                // empty address.
                if (strAttr.Length > 1 && "1" == strAttr[0])
                {
                    string strLinkName = strAttr[1] + ".URL";
                    string strPostDataName = strAttr[1] + ".PostData";

                    string strDefaultLink = I4Framework.Func.GetAppGlobalPermanentData(strLinkName, "", false);
                    if (string.IsNullOrEmpty(strDefaultLink))
                    {
                        strDefaultLink = I4Framework.Func.GetResource(strLinkName, "") as string;
                    }

                    string strPostData = I4Framework.Func.GetResource(strPostDataName, "") as string;

                    // 1. 替換公式 {亂碼},{密碼},{使用者ID},{使用者帳號},{營業員帳號}
                    strDefaultLink = strDefaultLink.Replace("[USER]", selectedAccount.UserName);
                    strDefaultLink = strDefaultLink.Replace("[ACC]", selectedAccount.Account);
                    strDefaultLink = strDefaultLink.Replace("[MAC]", GetMacAddress());
                    // [PWD] receives the MeEncode value, whereas %CUST_PWD% in the post data gets
                    // the plain password.
                    strDefaultLink = strDefaultLink.Replace("[PWD]", strPasswordMeEncode);
                    // [RAND] gets a new value on each call: the Base64 of a new GUID with '/', '+'
                    // and '=' removed.
                    strDefaultLink = strDefaultLink.Replace("[RAND]", Regex.Replace(
                        System.Convert.ToBase64String(Guid.NewGuid().ToByteArray()), "[/+=]", "")
                        );

                    if (!string.IsNullOrEmpty(strPostData))
                    {
                        // An account "0123-456789" fills %BRANCH% with "0123" and %ACCOUNT% with
                        // "456789"; without a '-' both placeholders stay as they are.
                        string[] strBranchAccount = selectedAccount.Account.Split('-');
                        if (strBranchAccount.Length > 1)
                        {
                            strPostData = strPostData.Replace("%BRANCH%", strBranchAccount[0]);
                            strPostData = strPostData.Replace("%ACCOUNT%", strBranchAccount[1]);
                        }
                        strPostData = strPostData.Replace("%CUST_PWD%", strPassword);
                        // For a link L and post data P the address becomes L + "?" + P.
                        strLink = strDefaultLink + "?" + strPostData;
                    }
                    else
                    {
                        strLink = strDefaultLink;
                    }
                }

                // Setting the address is marshalled to the UI thread because SetLink is reached
                // from trade API callbacks.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    border_msg.Visibility = Visibility.Collapsed;
                    cefBrowser.Address = strLink;
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.MsgBox, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the physical address of the fastest interface whose address string has at least
        /// 12 characters, or an empty string when none qualifies. On equal speeds the first one
        /// found is kept, so interfaces at 100 and 1000 give the 1000 one.
        /// </summary>
        private string GetMacAddress()
        {
            string macAddress = string.Empty;
            long maxSpeed = -1;
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                string tempMac = nic.GetPhysicalAddress().ToString();
                if (nic.Speed > maxSpeed && !string.IsNullOrEmpty(tempMac) && tempMac.Length >= 12)
                {
                    maxSpeed = nic.Speed;
                    macAddress = tempMac;
                }
            }
            return macAddress;
        }

        /// <summary>
        /// Handles the selector's account change, and a repeat of the current mask does nothing.
        /// The new mask is kept in strCurAccount even when it is not in accountMap. The ini write,
        /// the broadcast and ParseTag happen only for accounts in the map.
        /// </summary>
        private void AccountSelector_OnAccountChanged(string AccMask)
        {
            try
            {
                if (strCurAccount.Equals(AccMask)) return;

                strCurAccount = AccMask;

                if (!accountMap.ContainsKey(strCurAccount))
                    return;

                ADIAccount pAcc = accountMap[strCurAccount];
                if (pAcc != null)
                {
                    selectedAccount = pAcc;
                }

                // 記錄設定
                Util.WriteString("DockWeb", "DockWeb_AccountSelector", strCurAccount, m_strUserSettingFile, "utf-8");

                // Sends the chosen account to the message center under
                // DockTrader_WriteUserSetting, along with the local ini write above.
                I4Framework.Func.SendMessage(this, MessageType.SendCenter, strCurAccount, "DockTrader_WriteUserSetting");
        
                ParseTag();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.MsgBox, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
