/*
 * Code-behind for a WPF panel that hosts a WebBrowser and points it at a page built for the chosen
 * trading account. On first load it registers for account messages from the host and restores the
 * last account, taken from a parent Grid's DataContext or from an INI file. It then starts threads
 * that log the assembly version and connect to the trade API. Account updates from the API rebuild
 * accountMap and reselect the current account. ParseTag then either reuses a cached password or
 * sends a general query, and the reply fills the static password dictionaries and calls SetLink,
 * which builds the URL and sets the browser Source on the dispatcher. All account state is static,
 * so every instance shares it.
 */
using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Threading;
using System.Diagnostics;
using System.Windows.Threading;
using Microsoft.Win32;
using TCTradeWrapperAPILib;
using TCoreAPI;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace DockWeb
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// A COM interface that the browser's document object is cast to, so QueryService can reach
        /// the automation object behind it. PreserveSig makes QueryService return its HRESULT as an
        /// int instead of throwing.
        /// </summary>
        [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IOleServiceProvider
        {
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid, [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }

        /// <summary>
        /// Sets the Silent property on the automation object behind the hosted browser, using
        /// late-bound COM. When Document is null or does not expose the provider interface, the
        /// cast yields null and nothing is set.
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
                // The returned HRESULT is not checked; whether the call worked is judged only by
                // whether webBrowser comes back non-null.
                sp.QueryService(ref IID_IWebBrowserApp, ref IID_IWebBrowser2, out webBrowser);

                // this could be null for elevated IE
                if (webBrowser != null)
                {
                    // PutDispProperty makes InvokeMember set Silent through IDispatch, because the
                    // object has no static type here, only a COM dispatch identity.
                    webBrowser.GetType().InvokeMember("Silent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.PutDispProperty, null, webBrowser, new object[] { silent });
                }
            }
        }

        /// <summary>
        /// Static, so all instances share one selected account. It is null until an account key
        /// matches in TradeAPI_OnAccountUpdate or AccountSelector_OnAccountChanged, and ParseTag,
        /// SetLink and the query reply all read it.
        /// </summary>
        public static ADIAccount selectedAccount = null;
        /// <summary>
        /// Keyed by BrokerID + "-" + Account; for example, broker "B1" with account "123-456" gives
        /// "B1-123-456". strCurAccount is looked up against these keys, so the selector's value
        /// must use the same form.
        /// </summary>
        public static ConcurrentDictionary<string, ADIAccount> accountMap = new ConcurrentDictionary<string, ADIAccount>();
        // key1: 帳號 , value: 憑證密碼
        public static Dictionary<string, string> dict_account2pwd = new Dictionary<string, string>();
        // key1: 帳號 , value: 不轉碼版密碼
        private static Dictionary<string, string> dict_account2pwdMeEncode = new Dictionary<string, string>();
        /// <summary>
        /// Guards UserControl_Loaded, because WPF can raise Loaded more than once for the same
        /// control, for example when it is re-attached to the tree; registration and the start-up
        /// threads must happen only once.
        /// </summary>
        private bool IsFirstload = false;
        /// <summary>
        /// The account key last chosen, in accountMap key form. While it is empty,
        /// TradeAPI_OnAccountUpdate neither selects an account nor calls ParseTag.
        /// </summary>
        private string strCurAccount = "";
        /// <summary>
        /// Copy of Tag, read as "kind:name". Only kind "1" leads to navigation, and name is the
        /// prefix of the resource keys for the URL and the post data.
        /// </summary>
        private string strTag = "";
        public CTCTradeAPIEx TradeAPI = null;
        /// <summary>
        /// INI file that stores the chosen account under section "DockWeb", key
        /// "DockWeb_AccountSelector".
        /// </summary>
        private string m_strUserSettingFile = I4Framework.Prop.AppRootPath + "UserSetting.ini";

        public UserControl1()
        {
            InitializeComponent();

            // The registry value is named after the running executable, so the host process name
            // plus ".exe" is used rather than this assembly's name.
            var appName = Process.GetCurrentProcess().ProcessName + ".exe";
            SetIE11KeyforWebBrowserControl(appName);
        }

        /// <summary>
        /// Writes the DWORD 11001 under the current user's FEATURE_BROWSER_EMULATION key, with the
        /// given executable name as the value name. If the key cannot be opened, it only writes a
        /// debug line and returns.
        /// </summary>
        public void SetIE11KeyforWebBrowserControl(string appName)
        {
            RegistryKey Key = null;
            try
            {
                if (Environment.Is64BitProcess)
                {
                    Key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                }
                else
                {
                    Key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", true);
                }
                if (Key == null)
                {
                    Debug.WriteLine("Could not open registry key to set IE11 for browser control");
                    return;
                }
                // Any existing value with the same name is replaced.
                Key.SetValue(appName, 11001, RegistryValueKind.DWord);

                int value = (int)Key.GetValue(appName);
                if (value != 11001)
                    Debug.WriteLine("Key already set to a different value ({0}), overwriting.", value);
            }
            finally
            {
                // Runs on both the normal and the early-return path; the null-conditional covers
                // an OpenSubKey that returned null.
                Key?.Close();
            }
        }

        private void MyWebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
        }

        private void MyWebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void MyWebBrowser_Unloaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // From here on, setup runs only on the first Loaded event.
            if (!IsFirstload)
            {
                IsFirstload = true;

                // Tag must be non-null at load time. ToString on null throws before any
                // registration happens, and IsFirstload is already true, so the setup is never
                // retried.
                strTag = this.Tag.ToString();

                // 註冊到 DockTrader 的訊息主機
                I4Framework.Func.RegisterMessage(this, "DockTrader_ChangeAccount");
                I4Framework.Func.RegisterMessage(this, "DockTrader_SelectedAccount");
                // Both registrations come before this request, so the host's
                // DockTrader_SelectedAccount answer can reach OnFrameworkMessageEx.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Private, null, "DockTrader_RequestSelectedAccount");

                string strPassword = "";
                // A non-blank string DataContext on a parent Grid takes priority. Otherwise the
                // INI value is used, read only when the file exists. With no Grid parent the value
                // stays empty.
                if (this.Parent != null && this.Parent is Grid)
                {
                    string strAccount_from_datacontext = (this.Parent as Grid).DataContext as string;

                    if (String.IsNullOrWhiteSpace(strAccount_from_datacontext))
                    {
                        // 從永久性資料中取出帳戶資訊
                        if (File.Exists(m_strUserSettingFile))
                            strPassword = TCoreAPI.Util.ReadString("DockWeb",  "DockWeb_AccountSelector", "", m_strUserSettingFile, "utf-8", 1024);
                    }
                    else
                    {
                        strPassword = strAccount_from_datacontext;
                    }
                }

                // strCurAccount is set before SetAccount. If the selector raises OnAccountChanged
                // with this same value, that handler returns early instead of rewriting the INI
                // and broadcasting again.
                strCurAccount = strPassword;
                // 回復永久資料設定
                AccountSelector.SetAccount(strPassword);

                // Version logging and the API connection run on their own threads, so neither
                // blocks the UI thread's Loaded handling.
                Thread thread_check_version = new Thread(new ThreadStart(ReadFileVersion));
                thread_check_version.Start();
                new Thread(InitTradeAPI).Start();
            }
        }

        /// <summary>
        /// 讀取元件檔案版本 (寫入記錄)
        /// </summary>
        private void ReadFileVersion()
        {
            try
            {
                // Reads the file version of the assembly that contains this control from its file
                // on disk. The catch keeps a failure here from escaping the thread; the error is
                // logged instead.
                string strVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { "[DockWeb][ReadFileVersion] " + strVersion });
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 建立交易連線: the account list and the account password query come through it
        /// </summary>
        private void InitTradeAPI()
        {
            try
            {
                // When no connection is returned, no handlers are attached, so this panel never
                // receives accounts and never navigates.
                TradeAPI = TCoreAPI.Trade.GetConnection(null);
                if (TradeAPI == null)
                    return;
                // The handlers are attached before UpdateAccount1, so anything the API raises in
                // reply to that request reaches them.
                TradeAPI.OnCommandMsg += TradeAPI_OnCommandMsg;
                TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                TradeAPI.OnGeneralQueryReturn += TradeAPI_OnGeneralQueryReturn;
                // Requests account data with the ADI_GetAccount selector. The accounts themselves
                // are read only in TradeAPI_OnAccountUpdate.
                TradeAPI.UpdateAccount1((int)AdiGetData.ADI_GetAccount, 0, "");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 清除驅動程式佔用記憶體: waits for the full collection that closing the panel forces
        /// </summary>
        private void ClearDriverMemory()
        {
            // Blocks the dispatcher thread until the runtime reports a full collection as
            // complete; the returned status is discarded.
            GC.WaitForFullGCComplete();
        }

        /// <summary>
        /// Unloaded also fires when the control is only moved within the tree. The cleanup is
        /// therefore deferred to ContextIdle and runs only if Parent is still null by then, meaning
        /// the control was really detached rather than re-parented.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => 
                {
                    try
                    {
                        if (this.Parent == null)
                        {
                            // Unhooking Loaded and removing the logical child drop references that
                            // would keep the browser reachable. Dispose then closes the native
                            // browser, and setting the field to null makes SetLink's null check
                            // skip any navigation still queued.
                            MyWebBrowser.Loaded -= MyWebBrowser_Loaded;

                            // 切斷 userControl 中所有內部元件關聯性 (必須加) 
                            this.RemoveLogicalChild(MyWebBrowser);
                            // 關閉 browser
                            MyWebBrowser.Dispose();
                            // 釋放記憶體
                            MyWebBrowser = null;

                            // 清除驅動程式佔用記憶體
                            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(ClearDriverMemory));

                            // These collections are static, so clearing them here also empties the
                            // accounts and cached passwords seen by every other instance of this
                            // control.
                            dict_account2pwd.Clear();
                            dict_account2pwdMeEncode.Clear();
                            accountMap.Clear();
                            // 強制回收記憶體
                            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Unlike the other handlers, this one logs only the stack trace, without
                        // the message.
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.StackTrace });
                    }
                }));
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 接收 I4Framework 的訊息
        /// 訊息只能由 DockTrader 送出, 下屬的 DockItem 不能送出這些訊息。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="MsgType"></param>
        /// <param name="MsgData"></param>
        /// <param name="Group"></param>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Group carries the message name. A null Group throws in ToString and is caught
                // and logged below.
                switch (Group.ToString())
                {
                    case "DockTrader_ChangeAccount":
                        // Data that is not a string, or is an empty string, is ignored, and the
                        // selector keeps its current account.
                        if (!String.IsNullOrEmpty(MsgData as string))
                            AccountSelector.SetAccount(MsgData as string);
                        break;

                    case "DockTrader_SelectedAccount":
                        // The selected-account answer is handled once: after the first reply this
                        // control unregisters, so later broadcasts with that name are ignored.
                        // DockTrader_ChangeAccount stays registered, and the goto reuses its
                        // handling for this reply.
                        I4Framework.Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");
                        goto case "DockTrader_ChangeAccount";
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Only message type 2 with code 0 is acted on; all other messages are ignored.
            if (MsgType == 2)
            {
                switch (MsgCode)
                {
                    //當收到OnAccountUpdate通知時，return 0 API才會帶出有資料的 OnAccountUpdate 
                    case 0:
                        // The reset of the account map and both password caches is queued on the
                        // dispatcher at ContextIdle rather than done on the calling thread.
                        Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                        {
                            try
                            {
                                lock (accountMap)
                                    accountMap.Clear();

                                dict_account2pwd.Clear();
                                dict_account2pwdMeEncode.Clear();
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
                            }
                        }));

                        break;
                }
            }
        }

        /// <summary>
        /// 帳戶資訊更新
        /// 當帳戶 Login 完成、GetAccountData 完成，或是調整 API 參數時會觸發此事件
        /// </summary>
        /// <param name="dataType"></param>
        /// <param name="AccMask"></param>
        /// <param name="itemCount"></param>
        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            // Only dataType 1 is handled. The map is rebuilt from scratch, so accounts the API no
            // longer reports disappear from it.
            if (dataType == 1)
            {
                try
                {
                    if (dataType == 1)
                    {
                        //清除修改失敗時，回復前一個成功的設定之暫存
                        accountMap.Clear();
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { "[DockWeb][TradeAPI_OnAccountUpdate] itemCount=" + itemCount.ToString() });

                        for (int i = 0; i < itemCount; i++)
                        {
                            // Each index gets a fresh ADIAccount for GetAccountData to fill. Any
                            // result other than 1 skips that index, so the map can end up with
                            // fewer entries than itemCount.
                            ADIAccount newAccount = new ADIAccount();
                            //若該 clsid 找不到對應的 Class，那麼方法將失敗
                            int ret = TradeAPI.GetAccountData(dataType, i, "", newAccount);
                            if (ret != 1)
                            {
                                continue;
                            }

                            // An entry with the same broker-account key as an earlier one
                            // overwrites it.
                            accountMap[newAccount.BrokerID + "-" + newAccount.Account] = newAccount;
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { "[TWAlertOrder][TradeAPI_OnAccountUpdate] account = " + newAccount.Account });
                        }

                        // The remembered account is reselected if it is in the rebuilt map; if
                        // not, selectedAccount keeps its previous value. ParseTag runs in both
                        // cases.
                        if (!String.IsNullOrEmpty(strCurAccount))
                        {
                            if (accountMap.ContainsKey(strCurAccount))
                            {
                                var account = accountMap[strCurAccount];
                                if (account != null)
                                    selectedAccount = account;
                            }

                            ParseTag();
                        }
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
                }
            }
        }

        /// <summary>
        /// 通用查詢
        /// </summary>
        /// <param name="lIndex"></param>
        /// <param name="strQueryName"></param>
        /// <param name="varQueryResult"></param>
        private void TradeAPI_OnGeneralQueryReturn(int lIndex, string strQueryName, ref object varQueryResult)
        {
            try
            {
                // Replies are matched to this instance by the hash-code index that ParseTag passes
                // to GeneralQuery, so queries of the same name from other instances are ignored.
                if (lIndex == this.GetHashCode() && strQueryName == "QueryAccountDataPwd" && varQueryResult != null)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, new string[] { " [GeneralQueryReturn] Index=" + lIndex + " strQueryName=" + strQueryName });

                    // The reply is a list of name=value pairs separated by '&'. For example,
                    // "ACCOUNT_MASK=123-456&Pwd=p1&MeEncode=p2" gives strReceive "123-456", strPwd
                    // "p1" and strPwdMeEncode "p2". The offsets 13 and 4 are the lengths of
                    // "ACCOUNT_MASK=" and "Pwd=", and a later matching item overwrites an earlier
                    // one.
                    string[] parameters = varQueryResult.ToString().Split(new char[] { '&' });
                    string strReceive = "";
                    string strPwd = "";
                    string strPwdMeEncode = ""; //不轉碼版
                    foreach (string item in parameters)
                    {
                        int iPos = -1;
                        iPos = item.ToString().IndexOf("ACCOUNT_MASK=");
                        if (iPos > -1)
                            strReceive = item.ToString().Substring(iPos + 13); //ACCOUNT_MASK=1234-5678-???

                        iPos = item.ToString().IndexOf("Pwd=");
                        if (iPos > -1)
                            strPwd = item.ToString().Substring(iPos + 4); //Pwd=???

                        iPos = item.ToString().IndexOf("MeEncode=");
                        if (iPos > -1)
                            strPwdMeEncode = item.ToString().Replace("MeEncode=", "");
                    }

                    // Both the account and the password must be present to cache the reply. A
                    // missing MeEncode part is stored as an empty string; otherwise the querying
                    // notice is replaced by the error notice.
                    if (String.IsNullOrEmpty(strPwd) == false && String.IsNullOrEmpty(strReceive) == false)
                    {
                        dict_account2pwd[strReceive] = strPwd;
                        dict_account2pwdMeEncode[strReceive] = strPwdMeEncode;

                        // Navigation happens only if the reply's account is still the selected
                        // account. Replies for an account the user has since left are only cached,
                        // and ParseTag uses them later.
                        if (strReceive == selectedAccount.Account)
                            SetLink(strPwd, strPwdMeEncode);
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
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Acts only when Tag splits on ':' into at least two parts, the first is "1" and an
        /// account is selected; for example, "1:Foo" gives kind "1" and name "Foo". A cached
        /// password leads straight to SetLink. Otherwise the querying notice is shown and a
        /// password query is sent, which is answered in TradeAPI_OnGeneralQueryReturn.
        /// </summary>
        private void ParseTag()
        {
            try
            {
                string[] internal_tag = strTag.Split(new char[] { ':' });
                if (internal_tag.Length > 1)
                {
                    if (internal_tag[0] == "1")
                    {
                        if (selectedAccount == null)
                            return;

                        if (dict_account2pwd.ContainsKey(selectedAccount.Account))
                        {
                            string strMeEncode;
                            // Both dictionaries are written together in the query reply; ?? ""
                            // covers a missing MeEncode entry so SetLink never gets null.
                            dict_account2pwdMeEncode.TryGetValue(selectedAccount.Account, out strMeEncode);
                            SetLink(dict_account2pwd[selectedAccount.Account], strMeEncode ?? "");
                        }
                        else
                        {
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                text_query.Visibility = Visibility.Visible;
                                text_error.Visibility = Visibility.Collapsed;
                                border_msg.Visibility = Visibility.Visible;
                            }));
                            // With LoginID "A1", Account "123-456" and BrokerID "B1", the string
                            // is "ROC_ID=A1&Account=123-456&BrokerID=B1".
                            string strParameters = string.Format("ROC_ID={0}&Account={1}&BrokerID={2}", selectedAccount.LoginID, selectedAccount.Account, selectedAccount.BrokerID);
                            // GetHashCode is the request index that TradeAPI_OnGeneralQueryReturn
                            // compares against to recognise this instance's reply.
                            TradeAPI.GeneralQuery(this.GetHashCode(), "QueryAccountDataPwd", strParameters, 1, selectedAccount.Account);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Builds the page address from a URL template and optional post data, both looked up by
        /// the tag's name part, and fills in the placeholders from the selected account. With kind
        /// other than "1", strLink stays empty.
        /// </summary>
        private void SetLink(string strPassword, string strPasswordMeEncode)
        {
            try
            {
                string strLink = "";
                string[] internal_tag = strTag.Split(new char[] { ':' });
                if (internal_tag.Length > 1)
                {
                    if (internal_tag[0] == "1")
                    {
                        // The URL from application global permanent data takes priority, with the
                        // resource as fallback. If neither yields a string, strUrl is null, the
                        // first Replace throws, and the error is logged without navigating.
                        string strUrl = I4Framework.Func.GetAppGlobalPermanentData(internal_tag[1] + ".URL", "", false);
                        if (String.IsNullOrEmpty(strUrl))
                            strUrl = I4Framework.Func.GetResource(internal_tag[1] + ".URL", "") as string;

                        string strPostData = I4Framework.Func.GetResource(internal_tag[1] + ".PostData", "") as string;

                        strUrl = strUrl.Replace("[USER]", selectedAccount.UserName);
                        strUrl = strUrl.Replace("[ACC]", selectedAccount.Account);
                        strUrl = strUrl.Replace("[MAC]", GetMacAddress());
                        strUrl = strUrl.Replace("[PWD]", strPasswordMeEncode);
                        // A new GUID's 16 bytes give 24 Base64 characters ending in "=="; removing
                        // '/', '+' and '=' leaves at most 22, and the value differs on every call.
                        strUrl = strUrl.Replace("[RAND]", Regex.Replace(Convert.ToBase64String(Guid.NewGuid().ToByteArray()), "[/+=]", ""));

                        if (!String.IsNullOrEmpty(strPostData))
                        {
                            // For account "123-456", %BRANCH% becomes "123" and %ACCOUNT% becomes
                            // "456". Any further parts are ignored, and an account without '-'
                            // leaves both placeholders unchanged.
                            string[] acc_internal = selectedAccount.Account.Split(new char[] { '-' });
                            if (acc_internal.Length > 1)
                            {
                                strPostData = strPostData.Replace("%BRANCH%", acc_internal[0]);
                                strPostData = strPostData.Replace("%ACCOUNT%", acc_internal[1]);
                            }

                            strPostData = strPostData.Replace("%CUST_PWD%", strPassword);
                            strLink = strUrl + "?" + strPostData;
                        }
                        else
                        {
                            strLink = strUrl;
                        }
                    }
                }

                // The Source is set through the dispatcher because SetLink may be called from
                // trade API event handlers. The null check skips navigation once
                // UserControl_Unloaded has disposed the browser.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    if(MyWebBrowser != null)
                        MyWebBrowser.Source = new Uri(strLink);
                }));
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Returns the physical address of the interface with the highest reported Speed, among
        /// those whose address string has at least 12 characters. Starting macSpeed at -1 lets a
        /// zero-speed interface qualify, a tie keeps the first interface found, and no qualifying
        /// interface gives an empty string.
        /// </summary>
        private string GetMacAddress()
        {
            string strMacAddress = string.Empty;
            long macSpeed = -1;

            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                string tempMac = nic.GetPhysicalAddress().ToString();

                if (nic.Speed > macSpeed && (!string.IsNullOrEmpty(tempMac)) && tempMac.Length >= 12)
                {
                    macSpeed = nic.Speed;
                    strMacAddress = tempMac;
                }
            }

            return strMacAddress;
        }        

        #region Private Member Function
        /// <summary>
        /// 帳戶資訊有異動時
        /// </summary>
        /// <param name="AccMask"></param>
        private void AccountSelector_OnAccountChanged(string AccMask)
        {
            try
            {
                // Choosing the account that is already current does nothing, so there is no INI
                // write, broadcast or navigation.
                if (strCurAccount.Equals(AccMask))
                    return;

                // Stored before the membership check, so an account key the API has not reported
                // yet is remembered. TradeAPI_OnAccountUpdate selects it once it arrives.
                strCurAccount = AccMask;

                if (!accountMap.ContainsKey(strCurAccount))
                    return;

                // 切換 account
                var account = accountMap[strCurAccount];
                // A key that maps to a null value leaves the previous selection in place, but the
                // new key is still persisted and broadcast below.
                if (account != null)
                    selectedAccount = account;



                // 設定永久資料
                TCoreAPI.Util.WriteString("DockWeb", "DockWeb_AccountSelector", strCurAccount, m_strUserSettingFile, "utf-8");

                // 設定為回復配置的項目，下一次啟動會自動回復此項作業

                // 報告 MessageHost, 讓 DockTrader 做更新作業, 使所有 DockingItem 皆更新為同一個帳戶
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Private, strCurAccount, "DockTrader_WriteUserSetting");

                // The account is persisted and broadcast before this call, so the host and the
                // other panels switch even if this navigation fails or waits for a password query.
                ParseTag();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion
    }
}
