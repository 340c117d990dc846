/*
 * Shows the latest system announcement in a label that scrolls right to left when it is wider than
 * the window. The first text comes from the last type-5 line of the system message log. Later text
 * comes from announcement commands the member client receives after Window_Loaded starts a
 * background connection thread. A 20 ms DispatcherTimer calls RunMove, which moves the label's
 * left margin one pixel per tick, and visibility changes stop the timer while hidden and restart
 * the scroll. Closing only hides the window, so the same instance keeps its timer and its
 * connection.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Collections.Generic;
using TCMemberLoginAPILib;

namespace LanneLio
{
    /// <summary>
    /// AnnMarquee.xaml 的互動邏輯
    /// </summary>
    public partial class AnnMarquee : Window
    {
        /// <summary>
        /// Set by Window_Loaded so the connection thread starts at most once per window instance.
        /// </summary>
        bool IsRunTCoreCreate = false;
        /// <summary>
        /// Member client created on the connection thread; its OnCommandMsg callback feeds
        /// UpdateAnn.
        /// </summary>
        MemberLoginAPI memberAPI;
        /// <summary>
        /// Calls RunMove every 20 ms on the UI thread; Window_IsVisibleChanged stops it while the
        /// window is hidden.
        /// </summary>
        System.Windows.Threading.DispatcherTimer MoveTimer;
        /// <summary>
        /// Captured once so every log line from this instance carries the same tag.
        /// </summary>
        int m_hashCode = 0;

        public AnnMarquee()
        {
            InitializeComponent();
            m_hashCode = this.GetHashCode();
            this.Foreground = I4Framework.Func.GetResource("DataGridFG", null) as System.Windows.Media.Brush;
            this.Background = I4Framework.Func.GetResource("DataGridBG", null) as System.Windows.Media.Brush;
            labTitle.Foreground = I4Framework.Func.GetResource("DataGridFG", null) as System.Windows.Media.Brush;
            try
            {
                // A failure to read the log is only logged, so the window still opens with the
                // label's XAML content and the timer below still starts.
                SetAppManagerAnn();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", I4Framework.Define.LogStatus.Error);
            }
            MoveTimer = new System.Windows.Threading.DispatcherTimer();
            MoveTimer.Tick += RunMove;
            // One pixel per 20 ms tick gives a scroll speed of about 50 pixels per second.
            MoveTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);
            MoveTimer.Start();
        }

        /// <summary>
        /// 更新公告
        /// </summary>
        private void SetAppManagerAnn()
        {
            int intCount = 0;
            string strInput;
            string strTitle = "";
            // The reader is not in a using block, so an exception while reading leaves the file
            // open, and a missing log file throws to the caller.
            StreamReader SReader = new StreamReader(I4Framework.Prop.AppGlobalRootPath + @"\Logs\SystemMessageLog.txt");
            // Every line is scanned and each matching line overwrites strTitle, so the last
            // announcement in the file wins.
            while ((strInput = SReader.ReadLine()) != null)
            {
                intCount++;
                // A line is a run of bracketed fields followed by free text: the second field must
                // be 5, four more fields are skipped, and the rest is the title, so
                // "[a][5][b][c][d][e]Hello{,}World" yields "Hello{,}World". A missing ']' or one
                // at position 0 stops parsing that line.
                int iEndPos = strInput.IndexOf(']', 0);
                if (iEndPos > 0)
                {
                    strInput.Substring(0, iEndPos).Replace("[", "");
                    strInput = strInput.Substring(iEndPos + 1);
                    iEndPos = strInput.IndexOf(']', 0);
                    //5: 系統公告
                    if (iEndPos > 0 && strInput.Substring(0, iEndPos).Replace("[", "") == "5")
                    {
                        strInput = strInput.Substring(iEndPos + 1);
                        iEndPos = strInput.IndexOf(']', 0);
                        if (iEndPos > 0)
                        {
                            strInput.Substring(0, iEndPos).Replace("[", "");
                            strInput = strInput.Substring(iEndPos + 1);
                            iEndPos = strInput.IndexOf(']', 0);
                            if (iEndPos > 0)
                            {
                                strInput.Substring(0, iEndPos).Replace("[", "");
                                strInput = strInput.Substring(iEndPos + 1);
                                iEndPos = strInput.IndexOf(']', 0);
                                if (iEndPos > 0)
                                {
                                    strInput.Substring(0, iEndPos).Replace("[", "");
                                    strInput = strInput.Substring(iEndPos + 1);
                                    iEndPos = strInput.IndexOf(']', 0);
                                    if (iEndPos > 0)
                                    {
                                        strInput.Substring(0, iEndPos).Replace("[", "");
                                        strInput = strInput.Substring(iEndPos + 1);
                                        strTitle = strInput;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            SReader.Close();
            // An empty file or no matching line keeps the label's existing content.
            if (strTitle.Length > 0)
            {
                // "{,}" becomes two spaces, so "Hello{,}World" shows as "Hello  World".
                labTitle.Content = strTitle.Replace("{,}", "  ");
            }
        }

        /// <summary>
        /// Runs on each timer tick. Example: a label 800 px wide in a 500 px window has its margin
        /// go 100, 99, … down to -800; at -800 the absolute value reaches the width and the margin
        /// resets to 100, so the text comes back in starting 100 px from the left edge.
        /// </summary>
        public void RunMove(System.Object sender, System.EventArgs e)
        {
            try
            {
                // A label that fits in the window is pinned at margin 0 and does not move.
                if (labTitle.ActualWidth > this.ActualWidth)
                {
                    if (Math.Abs(labTitle.Margin.Left) >= labTitle.ActualWidth)
                    {
                        Thickness th = new Thickness(100, labTitle.Margin.Top, labTitle.Margin.Right, labTitle.Margin.Bottom);
                        labTitle.Margin = th;
                    }
                    else
                    {
                        Thickness th = new Thickness(labTitle.Margin.Left - 1, labTitle.Margin.Top, labTitle.Margin.Right, labTitle.Margin.Bottom);
                        labTitle.Margin = th;
                    }
                }
                else
                {
                    Thickness th = new Thickness(0, labTitle.Margin.Top, labTitle.Margin.Right, labTitle.Margin.Bottom);
                    labTitle.Margin = th;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", I4Framework.Define.LogStatus.Error);
            }
        }

        /// <summary>
        /// Turns a close into a hide, so the window can be shown again without being rebuilt.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // 目標書窗隱藏前清除關閉的狀態旗標，表示非關閉中，所以Cancel會正確運作，讓書窗隱藏。
            typeof(Window).GetField("_isClosing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(sender, false);
            // Cancelling keeps the window object, so UpdateAnn and the timer keep working on the
            // same instance after it is shown again.
            e.Cancel = true;
            (sender as Window).Hide();
        }

        private void Window_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // The timer is always stopped first and started again only when visible, so a
                // hidden window does not tick.
                MoveTimer.Stop();
                if (IsVisible)
                {
                    MoveTimer.Start();
                }
                // A scrolling label restarts from margin 100 whenever visibility changes, so a
                // reopened window shows the text from its beginning.
                if (labTitle.ActualWidth > this.ActualWidth)
                {
                    Thickness th = new Thickness(100, labTitle.Margin.Top, labTitle.Margin.Right, labTitle.Margin.Bottom);
                    labTitle.Margin = th;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", I4Framework.Define.LogStatus.Error);
            }
        }

        /// <summary>
        /// Called from the member client's command callback. The content change is queued on the
        /// application dispatcher, and CRLF pairs become two spaces so the text stays on one line.
        /// </summary>
        public void UpdateAnn(string strAnn)
        {
            try
            {
                MoveTimer.Stop();
                System.Windows.Application.Current.Dispatcher.InvokeAsync(() => { return labTitle.Content = strAnn.Replace("\r\n", "  "); });
                // InvokeAsync returns without waiting, so the timer restarts before the queued
                // content change has run.
                MoveTimer.Start();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", I4Framework.Define.LogStatus.Error);
            }
        }

        /// <summary>
        /// Reads the host address and system name from permanent app data. Returns 0 without
        /// connecting when the client is null, otherwise the client's return code, which
        /// BeginConnectToTCore does not check.
        /// </summary>
        private int Connect(MemberLoginAPI MemberAPI)
        {
            string strAddress = I4Framework.Func.GetAppGlobalPermanentData("TCHostAddress", ".", false).ToString();
            string strSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "JALRELOR", false).ToString();
            // A SIM session connects to the same host under the system name with "_SIM" appended,
            // for example "JALRELOR_SIM".
            if (I4Framework.Func.GetAppGlobalPermanentData("SessionType", "", false).ToString() == "SIM")
            {
                strSystemName = strSystemName + "_SIM"; //同主機SIMULATOR模式
            }

            Trace.WriteLine("TCHostAddress = " + strAddress);
            Trace.WriteLine("TCSystemName = " + strSystemName);
            if (MemberAPI == null)
                return 0;
            int rc = MemberAPI.Connect(strAddress, strSystemName);
            Trace.WriteLine("MemberAPI connect return = " + rc);
            return rc;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsRunTCoreCreate)
            {
                IsRunTCoreCreate = true;
                // The connect runs on its own thread so a slow connect does not block the window's
                // UI thread.
                System.Threading.Thread myThread = new System.Threading.Thread(new System.Threading.ThreadStart(BeginConnectToTCore));
                myThread.Start();
            }
        }

        /// <summary>
        /// 連線TCore: the member client whose command messages carry the announcements, connected
        /// to the trading core.
        /// </summary>
        private void BeginConnectToTCore()
        {
            try
            {
                memberAPI = new MemberLoginAPI();
                // The handler is attached before Connect so messages arriving right after
                // connecting are not missed.
                memberAPI.OnCommandMsg += memberAPI_OnCommandMsg;
                Connect(memberAPI);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", I4Framework.Define.LogStatus.Error);
            }
        }

        private void memberAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Every command is logged in full before any filtering.
            WriteLog($"MsgType={MsgType}, MsgCode={MsgCode}, MsgString={MsgString}");
            try
            {
                //Server端發會員令，此區是會員接主機系統令MsgType=2、MsgCode=11的JSON。
                if (MsgType == 2 && MsgCode == 11)
                {
                    // The payload is JSON, and only an inner MsgType of "5" is shown. When the
                    // parsed object is a Dictionary<string, object>, a missing annDate, annTime,
                    // MsgTitle or MsgText key throws from the indexer, and the catch drops the
                    // announcement after logging it.
                    var jsonParser = new System.Text.Json.JsonParser();
                    var obj = jsonParser.Parse(MsgString);
                    if ((obj as Dictionary<string, object>).ContainsKey("MsgType") &&
                        ((obj as Dictionary<string, object>)["MsgType"] as string) == "5")
                    {
                        string strMsg = "";
                        // Parts are joined with single spaces in the order date, time, title,
                        // text; null parts are skipped without leaving doubled spaces.
                        object objDate = (obj as Dictionary<string, object>)["annDate"];
                        //公告日期
                        if (objDate != null)
                        {
                            strMsg = objDate as string;
                        }
                        //公告時間
                        object objTime = (obj as Dictionary<string, object>)["annTime"];
                        if (objTime != null)
                        {
                            string strTime = objTime as string;
                            // Normalizes the time to HH:MM:SS. Example: "93005" stays "93005"
                            // after removing colons, is padded to "093005", becomes "0930:05", and
                            // then "09:30:05". The insert at 4 comes first so the insert at 2 does
                            // not shift it.
                            strTime = strTime.Replace(":", "");
                            strTime = strTime.PadLeft(6, '0');
                            strTime = strTime.Insert(4, ":");
                            strTime = strTime.Insert(2, ":");
                            if (strMsg.Length > 0)
                            {
                                strMsg = strMsg + " " + strTime;
                            }
                            else
                            {
                                strMsg = strTime;
                            }
                        }
                        //公告標題
                        object objMsgTitle = (obj as Dictionary<string, object>)["MsgTitle"];
                        if (objMsgTitle != null)
                        {
                            if (strMsg.Length > 0)
                            {
                                strMsg = strMsg + " " + (objMsgTitle != null ? objMsgTitle.ToString() : null);
                            }
                            else
                            {
                                strMsg = objMsgTitle as string;
                            }
                        }
                        //公告內容
                        object objMsgText = (obj as Dictionary<string, object>)["MsgText"];
                        if (objMsgText != null)
                        {
                            if (strMsg.Length > 0)
                            {
                                strMsg = strMsg + " " + (objMsgText != null ? objMsgText.ToString() : null);
                            }
                            else
                            {
                                strMsg = objMsgText as string;
                            }
                        }
                        UpdateAnn(strMsg);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", I4Framework.Define.LogStatus.Error);
            }
        }

        /// <summary>
        /// CallerMemberName fills caller, so each entry reads "[hash] Caller() msg".
        /// </summary>
        public void WriteLog(string msg = "", I4Framework.Define.LogStatus status = I4Framework.Define.LogStatus.Verbose, [System.Runtime.CompilerServices.CallerMemberName] string caller = "")
        {
            I4Framework.Func.SystemLogger(status, this, $"[{m_hashCode}] {caller}() {msg}");
        }
    }
}
