/*
 * Handles callbacks from the quote, member and advanced-quote APIs for the main content control
 * and turns them into UI actions and published status. General query results are filtered by name
 * in QuoteAPI_OnGeneralQueryReturn and passed to HandleGeneralQueryMessage. That method either
 * shows them in a reused popup window for each query kind on the UI thread or, for error results,
 * raises a dialog through ShowQueryFaileMessageWindow. Connection events update quoteAPI_connected
 * and dict_statusInfo, and each status change republishes the stored non-TradeErrorList statuses
 * through SendConnectionStatus and updates a status light. Member API command messages are queued
 * in CommandMsgQueue and handed to a CommandMsgWorker instead of being handled inline. ShowWebPage
 * opens a URL externally or in a modal window whose WebBrowser can close that window through a
 * message hook.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        private void QuoteAPI_OnUserConfigUpdate(string strQueryName, string strData)
        {
            // The raw data is logged before the check, so every update appears in the debug log
            // even when it is ignored.
            Func.SystemLogger(LogStatus.Debug, this, new string[] { "[QuoteAPI_OnUserConfigUpdate] strQueryName=" + strQueryName + " strData=" + strData });
            // Only this exact query name and data pair is acted on; any other name or data value
            // is logged and dropped.
            if (strQueryName == "DCORE.LOGIN.STATUS" && strData == "OK")
            {
                // The ready flag is set even when RiskSetting.self does not exist yet, so it
                // records the login state independently of the settings instance.
                SystemManager.RiskSetting.queryUserConfig_ready = true;
                // QueryUserConfig is called only on an existing RiskSetting instance; no instance
                // is created here.
                if (SystemManager.RiskSetting.self != null)
                {
                    SystemManager.RiskSetting.self.QueryUserConfig();
                }
            }
        }

        /// <summary>
        /// Holds the three arguments of one member API command message so they can be stored as a
        /// single item in CommandMsgQueue.
        /// </summary>
        public struct MemberAPICommandMsgStruct
        {            
            public int MsgType;
            public int MsgCode;
            public string MsgString;            
        }

        /// <summary>
        /// Runs on the thread that raises the member API event and does no processing itself; it
        /// queues the message and makes sure a worker is running to consume it.
        /// </summary>
        private void memberAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            Func.SystemLogger(LogStatus.Debug, this, new string[] { string.Format("[memberAPI_OnCommandMsg] MsgType={0}, MsgCode={1}, MsgString={2}", MsgType, MsgCode, MsgString) });

            MemberAPICommandMsgStruct my_event = new MemberAPICommandMsgStruct();
            my_event.MsgType = MsgType;
            my_event.MsgCode = MsgCode;
            my_event.MsgString = MsgString;
            // The message is enqueued before the worker is started or resumed, so the worker can
            // find it as soon as it runs.
            CommandMsgQueue.Enqueue(my_event);

            // The first message creates and starts the worker; later messages reuse the same
            // instance and only call Resume on it.
            if (worker_commandMsg == null)
            {
                worker_commandMsg = new CommandMsgWorker();
                worker_commandMsg.Start();
            }
            else
            {
                worker_commandMsg.Resume();
            }            
        }

        /// <summary>
        /// Shows a modal error dialog for a failed query. The work is posted to the UI thread with
        /// BeginInvoke and not waited on, so the caller returns before the dialog appears.
        /// </summary>
        private void ShowQueryFaileMessageWindow(string msg_type, string query_name)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {            
                try
                {
                    string title = "";
                    // Picks a localized title prefix by query name, with the given default text
                    // used when the resource is missing. Both the short and long names of the
                    // cover shortage and hold prompt queries map to the same title; unknown names
                    // leave the title empty.
                    switch (query_name)
                    {
                        case "QueryCoverShortage":
                        case "COVER_SHORTAGE":
                            title = Func.GetResource("CoverShortageWindow.k01", "备兑证券不足提醒").ToString();
                            break;
                        case "QueryExecEtfOptExercise":
                            title = Func.GetResource("OptionExerciseWindow.k01", "行权指派").ToString();
                            break;
                        case "QueryHoldPrompt":
                        case "HOLD_PROMPT":
                            title = Func.GetResource("ContractInfoWindow.k01", "持仓快到期与合约调整").ToString();
                            break;
                        case "QueryRiskToday":
                            title = Func.GetResource("RiskQueryWindow.k01", "风险通知").ToString();
                            break;
                        case "QueryDerivativesMsg":
                            title = Func.GetResource("DerivativesMsgWindow.k01", "通知讯息").ToString();
                            break;
                        default:
                            break;
                    }

                    // Only the three listed codes produce a dialog; any other msg_type keeps -1
                    // and nothing is shown. For example "-400" gives MessageValue -400, while
                    // "ERROR-400" (no colon, so not stripped by the caller) stays -1.
                    int MessageValue = -1;
                    if (msg_type == "-300")
                    {
                        MessageValue = -300;
                    }
                    else if (msg_type == "-400")
                    {
                        MessageValue = -400;
                    }
                    else if (msg_type == "0")
                    {
                        MessageValue = 0;
                    }
                    if (MessageValue != -1)
                    {
                        DialogWindow f = new DialogWindow(MessageValue, true, "", "", true);
                        // The dialog is owned by the main window only when the main window is
                        // allowed to show and has loaded; otherwise it has no owner.
                        if ((MainContent.DoNotShowMainWindow != "1" && Application.Current.MainWindow.IsLoaded))
                        {
                            f.Owner = Application.Current.MainWindow;
                        }
                        // When MainWindowPostfix is "4" the dialog is centered on the screen
                        // instead of using its default startup location.
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            f.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        // Prefixes the dialog's existing text with the title and a full-width
                        // colon; with an unknown query name the text starts with the bare colon.
                        f.text3.Text = title = (title + "：" + f.text3.Text);
                        // ShowDialog blocks the UI-thread callback until the user closes the
                        // dialog.
                        f.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
        }

        /// <summary>
        /// Routes one general query result to the matching popup window or message. queryType is
        /// the lIndex from the query callback: 0 is treated as a normal result and 1 as a possible
        /// error; QueryDerivativesMsg also accepts -777.
        /// </summary>
        private void HandleGeneralQueryMessage(int queryType, string queryName, string resultString)
        {
            try
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[] { "[HandleGeneralQueryMessage] queryType=" + queryType.ToString() + " queryName=" + queryName + " resultString=" + resultString });

                // For type 0, an empty, null or error result ends processing here, so none of the
                // branches below ever sees such a type 0 result.
                if (queryType == 0)
                {
                    if (string.IsNullOrEmpty(resultString))
                    {
                        return;
                    }
                    if (resultString.ToUpper().StartsWith("ERROR"))
                    {
                        return;
                    }
                }

                // Each popup branch follows the same pattern: a type 1 result beginning with ERROR
                // becomes a dialog, and anything else is shown in the query's window. A null
                // resultString with a nonzero type makes ToUpper throw, and the outer catch logs
                // it.
                if (queryName == "QueryRiskToday" || queryName == "RiskNotification")
                {
                    if (queryType == 1 && resultString.ToUpper().StartsWith("ERROR"))
                    {
                        // The whole string is upper-cased before "ERROR:" is removed, so
                        // "error:-300" becomes "-300", which ShowQueryFaileMessageWindow maps to
                        // -300.
                        string err_msg = resultString.ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(err_msg, queryName);
                    }
                    else
                    {
                        // Wait blocks this thread until the UI thread has run the lambda, so
                        // popups are updated one result at a time in arrival order.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                // The window is kept in a static self field and reused; a new one
                                // is created only when none exists or the previous one is no
                                // longer loaded, for example after it was closed.
                                if (RiskQueryWindow.self == null || !RiskQueryWindow.self.IsLoaded)
                                {                                    
                                    RiskQueryWindow.self = new RiskQueryWindow();                                    
                                }

                                // SetData decides whether there is anything to show; when it
                                // returns false the window is neither shown nor moved.
                                if (RiskQueryWindow.self.SetData(resultString))
                                {
                                    RiskQueryWindow.self.Topmost = true;
                                    RiskQueryWindow.self.Show();
                                    RiskQueryWindow.self.Activate();

                                    // Places the window in the bottom-left corner of the work
                                    // area: with a work area bottom of 1040 and a window height of
                                    // 300, Top becomes 740.
                                    Rect workingArea = SystemParameters.WorkArea;
                                    RiskQueryWindow.self.Left = workingArea.Left;
                                    // Left and Top are set after Show, so the window may briefly
                                    // appear at its default position before it moves.
                                    RiskQueryWindow.self.Top = workingArea.Bottom - RiskQueryWindow.self.Height;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        })).Wait();                        
                    }
                }
                else if (queryName == "QueryCoverShortage" || queryName == "COVER_SHORTAGE")
                {
                    // Same handling as the risk branch, for both names of the cover shortage
                    // query.
                    if (queryType == 1 && resultString.ToUpper().StartsWith("ERROR"))
                    {
                        string err_msg = resultString.ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(err_msg, queryName);
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                // CoverShortageWindow follows the same reuse rule as the other
                                // popups: it is recreated only when absent or no longer loaded.
                                if (CoverShortageWindow.self == null || !CoverShortageWindow.self.IsLoaded)
                                {
                                    CoverShortageWindow.self = new CoverShortageWindow();
                                }

                                if (CoverShortageWindow.self.SetData(resultString))
                                {
                                    CoverShortageWindow.self.Topmost = true;
                                    CoverShortageWindow.self.Show();
                                    CoverShortageWindow.self.Activate();

                                    Rect workingArea = SystemParameters.WorkArea;
                                    CoverShortageWindow.self.Left = workingArea.Left;
                                    CoverShortageWindow.self.Top = workingArea.Bottom - CoverShortageWindow.self.Height;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        })).Wait();                        
                    }
                }
                else if (queryName == "QueryExecEtfOptExercise")
                {
                    // Same handling for the option exercise query, which has a single name.
                    if (queryType == 1 && resultString.ToUpper().StartsWith("ERROR"))
                    {
                        string err_msg = resultString.ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(err_msg, queryName);
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                if (OptionExerciseWindow.self == null || !OptionExerciseWindow.self.IsLoaded)
                                {
                                    OptionExerciseWindow.self = new OptionExerciseWindow();
                                }

                                if (OptionExerciseWindow.self.SetData(resultString))
                                {
                                    OptionExerciseWindow.self.Topmost = true;
                                    OptionExerciseWindow.self.Show();
                                    OptionExerciseWindow.self.Activate();

                                    Rect workingArea = SystemParameters.WorkArea;
                                    OptionExerciseWindow.self.Left = workingArea.Left;
                                    OptionExerciseWindow.self.Top = workingArea.Bottom - OptionExerciseWindow.self.Height;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        })).Wait();                        
                    }
                }
                else if (queryName == "QueryHoldPrompt" || queryName == "HOLD_PROMPT")
                {
                    // Same handling for both names of the hold prompt query, shown in
                    // ContractInfoWindow.
                    if (queryType == 1 && resultString.ToUpper().StartsWith("ERROR"))
                    {
                        string err_msg = resultString.ToUpper().Replace("ERROR:", "");
                        ShowQueryFaileMessageWindow(err_msg, queryName);
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                if (ContractInfoWindow.self == null || !ContractInfoWindow.self.IsLoaded)
                                {
                                    ContractInfoWindow.self = new ContractInfoWindow();
                                }

                                if (ContractInfoWindow.self.SetData(resultString))
                                {
                                    ContractInfoWindow.self.Topmost = true;
                                    ContractInfoWindow.self.Show();
                                    ContractInfoWindow.self.Activate();

                                    Rect workingArea = SystemParameters.WorkArea;
                                    ContractInfoWindow.self.Left = workingArea.Left;
                                    ContractInfoWindow.self.Top = workingArea.Bottom - ContractInfoWindow.self.Height;
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                            }
                        })).Wait();                        
                    }
                }
                else if (queryName == "QueryReserveInfo")
                {
                    // Reserve info is not shown here; the raw result, including any error text of
                    // a type 1 result, is passed on with SMT_Update and the query name as the tag,
                    // without moving to the UI thread.
                    Func.SendMessage(this, MessageType.SMT_Update, resultString, "QueryReserveInfo");
                }
                else if (queryName == "QueryDerivativesMsg")
                {
                    // For this query any result starting with ERROR is ignored without a dialog,
                    // whatever its type.
                    if (resultString.ToUpper().StartsWith("ERROR"))
                    {                        
                    }
                    else
                    {
                        // Only types 0 and -777 open the popup; results of any other type are
                        // dropped.
                        if (queryType == 0 || queryType == -777)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                try
                                {
                                    if (DerivativesMsgWindow.self == null || !DerivativesMsgWindow.self.IsLoaded)
                                    {
                                        DerivativesMsgWindow.self = new DerivativesMsgWindow();
                                    }

                                    if (DerivativesMsgWindow.self.SetData(resultString))
                                    {
                                        DerivativesMsgWindow.self.Topmost = true;
                                        DerivativesMsgWindow.self.Show();
                                        DerivativesMsgWindow.self.Activate();

                                        Rect workingArea = SystemParameters.WorkArea;
                                        DerivativesMsgWindow.self.Left = workingArea.Left;
                                        DerivativesMsgWindow.self.Top = workingArea.Bottom - DerivativesMsgWindow.self.Height;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                }
                            })).Wait();
                        }
                    }
                }                
            }
            catch (Exception ex)
            {                
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Entry point for all general query results from the quote API. Only the listed query
        /// names are forwarded; any other name is logged and ignored.
        /// </summary>
        private void QuoteAPI_OnGeneralQueryReturn(int lIndex, string strQueryName , ref object varQueryResult)
        {
            try
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[] { "[QuoteAPI_OnGeneralQueryReturn] lIndex=" + lIndex.ToString() + " strQueryName=" + strQueryName });
                if(strQueryName == "QueryCoverShortage"
                    || strQueryName == "COVER_SHORTAGE"
                    || strQueryName == "QueryExecEtfOptExercise"
                    || strQueryName == "QueryHoldPrompt"
                    || strQueryName == "HOLD_PROMPT"
                    || strQueryName == "QueryReserveInfo"
                    || strQueryName == "QueryRiskToday"
                    || strQueryName == "RiskNotification"
                    || strQueryName == "QueryDerivativesMsg"
                    )
                {
                    // strMemo stays null when the API returns no result object, and null is passed
                    // on so HandleGeneralQueryMessage can apply its empty-result rules.
                    string strMemo = null;

                    if (varQueryResult != null)
                    {
                        strMemo = varQueryResult.ToString();
                        Func.SystemLogger(LogStatus.Debug, this, new string[] { "[QuoteAPI_OnGeneralQueryReturn] lIndex=" + lIndex.ToString() + " strQueryName=" + strQueryName + " pvparam=" + strMemo });
                    }

                    // lIndex is passed on as the queryType that decides between normal and error
                    // handling.
                    HandleGeneralQueryMessage(lIndex, strQueryName, strMemo);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Tracks the quote API connection from its command messages. Only MsgType 2 changes
        /// anything; other types are only logged.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                // This pair is returned from before the debug log line, so these messages are
                // neither logged nor processed.
                if (MsgType == 2 && MsgCode == 11)
                {
                    return;
                }

                Func.SystemLogger(LogStatus.Debug, this, new string[] { "[QuoteAPI_OnCommandMsg] MsgType=" + MsgType.ToString() + " MsgCode=" + MsgCode.ToString() + " MsgString=" + MsgString });
                
                if(MsgType == 2)
                {
                    if (MsgCode == 0)
                    {
                        // Code 0 marks the quote API as disconnected; nothing else is reset.
                        quoteAPI_connected = false;
                    }
                    else if (MsgCode == 1)
                    {
                        // Code 1 marks it connected and, when the risk settings instance exists,
                        // asks it to query the user configuration again.
                        quoteAPI_connected = true;

                        if (SystemManager.RiskSetting.self != null)
                        {
                            SystemManager.RiskSetting.self.QueryUserConfig();
                        }

                        // The error report window is created once on the UI thread and kept in a
                        // static field, so later reconnects skip it. Exceptions inside this lambda
                        // are swallowed without logging.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                if (MainContent.errorReportListWin == null)
                                {
                                    MainContent.errorReportListWin = new ErrorReportListWindow();
                                    MainContent.errorReportListWin.SetService();
                                }
                            }
                            catch(Exception)
                            {
                            }                            
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Publishes the App_ConnectionStatus topic once for every stored status type except
        /// TradeErrorList entries. It iterates a ToList snapshot of the keys, so entries added or
        /// removed meanwhile do not break the loop.
        /// </summary>
        public void SendConnectionStatus()
        {
            try
            {
                foreach (string bstrType in dict_statusInfo.Keys.ToList())
                {
                    if(!bstrType.StartsWith("TradeErrorList"))
                    {
                        int Status = dict_statusInfo[bstrType];

                        // A Trade status of 1 is published as -2 unless at least one login
                        // connection reports Status 2. For example Trade=1 with all logins at
                        // Status 1 is sent as -2.
                        if(bstrType == "Trade" && Status == 1)
                        {
                            bool trade_login_ok = false;
                            foreach (SystemManager.ConnectionData cd in SystemManager.ConnectionWindow.connDatas_login)
                            {
                                if(cd.Status == 2)
                                {
                                    trade_login_ok = true;
                                    break;
                                }
                            }
                            if(trade_login_ok == false)
                            {
                                Status = -2;
                            }
                        }

                        // Without a member API nothing is published, but the loop still runs
                        // through all keys.
                        if (memberAPI != null)
                        {
                            Func.SystemLogger(LogStatus.Debug, this, new string[] { "[SendConnectionStatus] send topic App_ConnectionStatus " + Status.ToString() + " " + bstrType });
                            // The topic call takes a ref object parameter, so an empty string
                            // object is passed as the extra data.
                            object param = "";
                            memberAPI.TopicPublish("App_ConnectionStatus", Status, bstrType, ref param);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        /// <summary>
        /// QuoteAdvAPI.StatusInfo
        /// </summary>
        /// <param name="bstrType"></param>
        /// <param name="Status"></param>
         private void QuoteAdvAPI_OnStatusInfoUpdate(string bstrType, int Status)
        {            
            // Logs on the calling thread, then does all the work on the UI thread without waiting
            // for it.
            Func.SystemLogger(LogStatus.Debug, this, new string[] { "[QuoteAdvAPI_OnStatusInfoUpdate] bstrType=" + bstrType + " Status=" + Status.ToString()});

            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    // TradeErrorList statuses replace each other: all stored keys with that prefix
                    // are removed before the new one is added, so at most one such key remains.
                    if(bstrType.StartsWith("TradeErrorList"))
                    {
                        foreach (string key in dict_statusInfo.Keys.ToList())
                        {
                            if (key.StartsWith("TradeErrorList"))
                            {
                                int t;
                                dict_statusInfo.TryRemove(key, out t);
                            }
                        }
                    }

                    // The indexer adds the type or overwrites its previous status.
                    dict_statusInfo[bstrType] = Status;

                    // Every update republishes the stored statuses, not only the one that changed.
                    SendConnectionStatus();

                    // TradeErrorList updates refresh the trade account light on page3; other types
                    // set the light for their own type on the status bar, when those objects
                    // exist.
                    if (bstrType.StartsWith("TradeErrorList"))
                    {
                        if (page3 != null)
                        {
                            page3.UpdateTradeAccountLightColor();
                        }
                    }
                    else
                    {
                        if (StatusBar.self != null)
                        {
                            StatusBar.self.SetLightColor(bstrType, Status);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));            
        }

        /// <summary>
        /// Copies the loaded page's title to WebWin through a late-bound Document, so it updates
        /// whichever window WebWin currently refers to. A failure of the dynamic call is logged.
        /// </summary>
        private void browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            try
            {
                WebBrowser webbrowser = sender as WebBrowser;
                if(webbrowser != null)
                {
                    dynamic d = webbrowser.Document;
                    this.WebWin.Title = d.Title;
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Opens a URL in one of three ways: "ex:"-prefixed URLs through the shell, others through
        /// the shell when openInBrowser is set, or otherwise in a modal WebBrowser window owned by
        /// owner.
        /// </summary>
        public void ShowWebPage(Window owner, string url, bool needRedirect, bool openInBrowser)
        {
            try
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[] { "[ShowWebPage] url=" + url + " needRedirect=" + needRedirect.ToString() + " openInBrowser=" + openInBrowser.ToString() });

                // An empty URL returns at once; a null URL goes on to throw at StartsWith and is
                // logged by the outer catch.
                if (url == "")
                {
                    return;
                }

                if (url.StartsWith("ex:"))
                {
                    url = url.Replace("ex:", "");
                    try
                    {
                        Process.Start(new ProcessStartInfo(url));
                    }
                    catch(Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                        // If the shell cannot open the URL, Internet Explorer is started with it
                        // as a fallback; a failure there is logged by the outer catch.
                        Process.Start("iexplore", url);                        
                    }
                }
                else
                {
                    // Redirection through GetUrl happens only when the caller asks for it and a
                    // non-empty ReDirUrl is stored in the app's global data.
                    string ReDirUrl = Func.GetAppGlobalPermanentData("ReDirUrl", "", false);
                    if (needRedirect == true && ReDirUrl != "")
                    {
                        url = GetUrl(url);
                    }

                    // The [LOCALE] placeholder is filled after any redirection, so a placeholder
                    // inside the redirected URL is replaced too.
                    url = url.Replace("[LOCALE]", url_locale);

                    if (openInBrowser)
                    {
                        // The shell is not called when the URL has become empty.
                        if(url != "")
                        {
                            Process.Start(new ProcessStartInfo(url));
                        }                        
                    }
                    else
                    {
                        Func.SystemLogger(LogStatus.Debug, this, new string[] { "[ShowWebPage] use WebBroswer" });

                        // A new window replaces WebWin on every call, and the load and hook
                        // handlers act on this field.
                        WebWin = new Window();
                        WebWin.Owner = owner;
                        WebWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                        WebWin.Width = MainContent.WebBrowserWindowWidth;
                        WebWin.Height = MainContent.WebBrowserWindowHeight;
                        // The main window's icon is copied only once it has loaded.
                        if (Application.Current.MainWindow.IsLoaded)
                        {
                            // copy MWQ7200 Icon to WebBrowser Window
                            WebWin.Icon = Application.Current.MainWindow.Icon;
                        }

                        WebBrowser browser = new WebBrowser();
                        // Navigation starts before the handlers are attached; the hook is what
                        // lets the page close WebWin.
                        browser.Navigate(url);
                        browser.MessageHook += browser_MessageHook;
                        browser.LoadCompleted += browser_LoadCompleted;

                        WebWin.Content = browser;
                        // ShowDialog keeps this call blocked until the web window is closed.
                        WebWin.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Closes WebWin when the browser receives message 130. It returns IntPtr.Zero and leaves
        /// handled false, so every message, including that one, still gets its normal processing.
        /// </summary>
        private IntPtr browser_MessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // close window if msg == 130
            if (msg == 130)
            {
                WebWin.Close();
            }

            return IntPtr.Zero;
        }
    }
}
