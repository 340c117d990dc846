/*
 * Hosts the application's main menu. On first load it reads the menu layout from a XAML file,
 * walks it to apply the font size and attach click handlers, and turns each element's Tag into a
 * framework message through DoSomething. A framework message of group
 * DockTrader_BeginConnectToTCore starts a background thread that connects a member client and a
 * quote client. The member client's status callback shows the masked login ID and reapplies the
 * saved Excel RTD settings, which are published through the quote client. The RTD toggle button
 * and the update-frequency items keep the check marks, Excel's RTDThrottleInterval registry value
 * and the saved RTDStatus and RTDThrottleInterval in step.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using TCMemberLoginAPILib;
using System.Collections.Concurrent;
using Microsoft.Win32;
using I4Framework;
using static I4Framework.Func;
using static I4Framework.Define;

namespace LanneLio
{
    public partial class AppManagerMenu : UserControl
    {
        /// <summary>
        /// This is set by the host: the dock's workspace. DoSomething uses it to save the layout
        /// before a logout or exit.
        /// </summary>
        public UserControl2 UserControl1 { get; set; }

        /// <summary>
        /// Loaded can fire more than once; this flag limits the menu load and handler wiring to the
        /// first time.
        /// </summary>
        bool IsInited = false;
        MemberLoginAPI memberAPI;
        /// <summary>
        /// Null until ConnectToTCore runs; the RTD setters and DoSomething's forced exit depend on
        /// it.
        /// </summary>
        GarviRex.LormeLinAPIEx QuoteAPI;
        /// <summary>
        /// The LiteMenu property "1" hides the login ID, system message and RTD controls, and
        /// member status is then ignored.
        /// </summary>
        bool m_isLiteMenu = false;
        int m_hashCode = 0;
        /// <summary>
        /// The CloseMainApp property, "1" by default. When it is on and the quote client exists, a
        /// forced exit is sent as a message instead of shutting down directly.
        /// </summary>
        bool bCloseMainApp = true;

        public AppManagerMenu()
        {
            InitializeComponent();
            m_hashCode = this.GetHashCode();
            m_isLiteMenu = (GetAppCommonProperty("LanneLio.LiteMenu", "0").ToString() == "1");
            bCloseMainApp = (GetAppCommonProperty("LanneLio.CloseMainApp", "1").ToString() == "1") ? true : false;
            // Subscribes to this message group; OnFrameworkMessageEx reacts to it by starting the
            // connection.
            RegisterMessage(this, "DockTrader_BeginConnectToTCore", false);

            var strFontSizeEnable = I4Framework.Func.GetAppGlobalPermanentData("EnableFontSize", "0", false);
            if (strFontSizeEnable == "1")
            {
                // The default passed here is strFontSizeEnable, which is "1" on this path, so a
                // missing FontSize selects the small size.
                var strUserFontSize = I4Framework.Func.GetAppGlobalPermanentData("FontSize", strFontSizeEnable, false);
                var strFontSize = "13";
                // Example: FontSize "3" reads DockTrader.FontSize.Large, which is 15 unless
                // configured; any value other than 1, 2 or 3 keeps 13.
                switch (strUserFontSize)
                {
                    case "1":
                        strFontSize = GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString();
                        break;
                    case "2":
                        strFontSize = GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString();
                        break;
                    case "3":
                        strFontSize = GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString();
                        break;
                }

                // double.Parse throws on a non-numeric property value, and nothing here catches
                // it, so the constructor fails.
                var dFontSize = double.Parse(strFontSize);
                this.FontSize = dFontSize;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsInited)
            {
                IsInited = true;
                try
                {
                    WriteLog("Thread Begin", LogStatus.Verbose);
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", LogStatus.Error);
                }
                try
                {
                    //載入User功能畫面
                    gridMenu.Children.Clear();
                    // If the file is missing or is not valid XAML, the exception reaches the outer
                    // catch. The grid then stays empty and the lite-menu hiding below is skipped.
                    using (System.IO.FileStream fs = new System.IO.FileStream(I4Framework.Prop.AppCulturePath + @"DockComs\SystemMenu.xaml", System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        object obj = System.Windows.Markup.XamlReader.Load(fs);
                        // A root that is not a UIElement is not added, so nothing gets wired.
                        if (obj is UIElement)
                        {
                            // add to grid
                            gridMenu.Children.Add(obj as System.Windows.UIElement);
                        }
                    }
                    try
                    {
                        // Handlers are attached after the elements are in the grid; a failure
                        // partway through leaves the earlier elements wired.
                        AddCustomEvent(gridMenu);
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", LogStatus.Error);
                    }
                    // The RTD toggle is also unchecked, disabled and made unfocusable, so it stays
                    // off and out of keyboard focus while collapsed.
                    if (m_isLiteMenu)
                    {
                        tbLoginID.Visibility = System.Windows.Visibility.Collapsed;
                        btnSysMsg.Visibility = System.Windows.Visibility.Collapsed;
                        btnRTDExcel.Visibility = System.Windows.Visibility.Collapsed;
                        btnRTDExcel.IsChecked = false;
                        btnRTDExcel.IsEnabled = false;
                        btnRTDExcel.Focusable = false;
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", LogStatus.Error);
                }
            }
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // Any other group is ignored; each matching message starts a new connection thread.
            if (Group as string == "DockTrader_BeginConnectToTCore")
            {
                BeginConnectToTCore();
            }
        }

        /// <summary>
        /// Uses the same rule as the announcement window: a SIM session appends "_SIM" to the
        /// system name. Returns 0 without connecting when the client is null, otherwise the
        /// client's return code, which ConnectToTCore does not check.
        /// </summary>
        private int Connect(MemberLoginAPI MemberAPI)
        {
            string strAddress = I4Framework.Func.GetAppGlobalPermanentData("TCHostAddress", ".", false).ToString();
            string strSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "JALRELOR", false).ToString();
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

        private void MemberAPI_OnMemberStatus(string MemberID, int Status)
        {
            // Only the first five characters reach the log, so "A123456789" is logged as
            // "A1234*****".
            WriteLog($"ID={MemberID.Substring(0, Math.Min(5, MemberID.Length))}*****, Status={Status}", LogStatus.Verbose);
            if (m_isLiteMenu)
            {
                return;
            }
            // Status 1 fills the display asynchronously on the UI thread; any other status clears
            // it with a blocking Invoke.
            if (Status == 1)
            {
                System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>//跨執行緒呼叫UI(另開一執行緒執行UI動作)
                {
                    try
                    {
                        if (MemberID.Length > 4)
                        {
                            // Every character except the last four is kept and those four become
                            // dots, so "A123456789" shows as "A12345●●●●". IDs of four or fewer
                            // characters show unmasked.
                            tbLoginID.Text = MemberID.Substring(0, MemberID.Length - 4) + new String('●', 4);
                        }
                        else
                        {
                            tbLoginID.Text = MemberID;
                        }

                        //Excel RTD檢查、連線與狀態顯示（依登入後User Profile設定）
                        var strRTDStatus = I4Framework.Func.GetAppGlobalPermanentData("RTDStatus", "0", false);
                        // A saved RTDStatus other than "0" or "1" changes nothing here, but the
                        // toggle is still synced below.
                        if (strRTDStatus == "1")
                        {
                            //登入後啟動RTDEnable，並依RTD使用者設定刷新值
                            SetRTDEnable(true);
                            // A missing or non-numeric interval falls back to 500 ms.
                            if (int.TryParse(I4Framework.Func.GetAppGlobalPermanentData("RTDThrottleInterval", "500", false), out int ri))
                            {
                                SetRTDInterval(ri);
                            }
                            else
                            {
                                SetRTDInterval(500);
                            }
                        }
                        else if (strRTDStatus == "0")
                        {
                            //登入後啟動RTDEnable關閉
                            SetRTDEnable(false);
                        }

                        //更新RTD button狀態與Menu刷新二次Check
                        UpdateRtdButtonStatus();
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", LogStatus.Error);
                    }
                });
            }
            else
            {
                try
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        tbLoginID.Text = "";
                    }));
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", LogStatus.Error);
                }
            }
        }

        /// <summary>
        /// Walks the element tree depth-first through Grid and StackPanel children and Menu and
        /// MenuItem items. Each element visited gets this control's font size and one handler.
        /// Elements of other types, and everything inside them, are left alone.
        /// </summary>
        private void AddCustomEvent(object objItem)
        {
            if (objItem is MenuItem)
            {
                MenuItem menuItem = (MenuItem)objItem;
                menuItem.FontSize = this.FontSize;
                menuItem.Click += menuItem_Click;
                string strIconPath = "";
                // Picks the icon file. An Image icon whose Tag names a .ico or .png file (in any
                // case) uses that name. An item with no icon whose Tag is "1" uses its header plus
                // ".ico", so header "Quotes" gives "Quotes.ico".
                if (menuItem.Icon != null)
                {
                    System.Windows.Controls.Image imgIcon = menuItem.Icon as System.Windows.Controls.Image;
                    if (imgIcon.Tag != null)
                    {
                        string strTag = imgIcon.Tag.ToString().ToLower();
                        if (strTag.Contains(".ico") || strTag.Contains(".png"))
                        {
                            strIconPath = imgIcon.Tag.ToString();
                        }
                    }
                }
                else if (menuItem.Tag != null && menuItem.Tag.ToString() == "1")
                {
                    strIconPath = menuItem.Header?.ToString() + ".ico";
                }
                if (!string.IsNullOrEmpty(strIconPath))
                {
                    try
                    {
                        string strExePath = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                        // The icon is replaced only when the file exists under
                        // zh-CHT\Dictionaries\Images next to the executable; otherwise the XAML
                        // icon stays.
                        if (File.Exists(strExePath + "\\" + "zh-CHT" + "\\Dictionaries\\Images\\" + strIconPath))
                        {
                            System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                            img.Source = new BitmapImage(new Uri(strExePath + "\\" + "zh-CHT" + "\\Dictionaries\\Images\\" + strIconPath, UriKind.Absolute));
                            menuItem.Icon = img;
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog("AddCustomEvent Exception : " + strIconPath);
                        WriteLog($"{ex}", LogStatus.Error);
                    }
                }
                for (int index = 0; index < menuItem.Items.Count; index++)
                {
                    AddCustomEvent(menuItem.Items[index]);
                }
            }
            else if (objItem is Menu)
            {
                Menu menu = (Menu)objItem;
                menu.FontSize = this.FontSize;
                menu.MouseLeftButtonUp += menu_MouseLeftButtonUp;
                for (int index = 0; index < menu.Items.Count; index++)
                {
                    AddCustomEvent(menu.Items[index]);
                }
            }
            else if (objItem is Button)
            {
                (objItem as Button).FontSize = this.FontSize;
                (objItem as Button).Click += button_Click;
            }
            else if (objItem is Grid)
            {
                Grid grid = objItem as Grid;
                for (int index = 0; index < grid.Children.Count; index++)
                {
                    AddCustomEvent(grid.Children[index]);
                }
            }
            else if (objItem is StackPanel)
            {
                StackPanel stackPanel = objItem as StackPanel;
                for (int index = 0; index < stackPanel.Children.Count; index++)
                {
                    AddCustomEvent(stackPanel.Children[index]);
                }
            }
        }

        /// <summary>
        /// The Tag format is "code,argument": 1 opens a workspace named by the header, 2 shows the
        /// app store, 3 runs the app named by the argument, and 4 forwards the argument to the app
        /// manager. Example: "3,MyApp" sends I4_ExecApp with "MyApp". Unknown codes do nothing, and
        /// codes 3 and 4 do nothing without an argument. Only the text between the first and second
        /// commas is forwarded.
        /// </summary>
        private void DoSomething(string sTag, string sHeader = "")
        {
            string[] IDs = sTag.Split(',');

            switch (IDs[0])
            {
                case "1":  //開啟使用者工作區
                    I4Framework.Func.SendMessage(this, MessageType.App, sHeader, "DockTrader_NewComponent");
                    break;
                case "2":  //顯示app商城
                    I4Framework.Func.SendMessage(this, MessageType.App, "", "I4_ShowAppStore");
                    break;
                case "3":  //執行app
                    if (IDs.Length > 1)
                    {
                        I4Framework.Func.SendMessage(this, MessageType.App, IDs[1], "I4_ExecApp");
                    }
                    break;
                case "4":  //從另個容器執行app                                       
                    if (IDs.Length > 1)
                    {
                        // Logout and forced exit need confirmation, and they save the workspace's
                        // layout first.
                        if (IDs[1].Contains("App_AppManagerConsole:LOG_OUT"))
                        {
                            if (I4Framework.Func.CloseConfirm())
                            {

                                this.UserControl1?.SaveUserLastLayout();
                                I4Framework.Func.SendMessage(this, MessageType.App, IDs[1], "DockTrader_AppManagerMenu");
                            }
                        }
                        else if (IDs[1].Contains("App_AppManagerConsole:SYSTEM_EXIT_FORCE"))
                        {
                            if (I4Framework.Func.CloseConfirm())
                            {
                                this.UserControl1?.SaveUserLastLayout();
                                // With CloseMainApp off, or with no quote client because no
                                // connection has been made yet, the process shuts down here
                                // instead of sending the exit message.
                                if (bCloseMainApp && QuoteAPI != null)
                                {
                                    I4Framework.Func.SendMessage(this, MessageType.App, IDs[1], "DockTrader_AppManagerMenu");
                                }
                                else
                                {
                                    System.Windows.Application.Current.Shutdown();
                                }
                            }
                        }
                        else
                        {
                            I4Framework.Func.SendMessage(this, MessageType.App, IDs[1], "DockTrader_AppManagerMenu");
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Menu and Button tags carry no header, so code 1 from them sends an empty workspace name.
        /// </summary>
        private void menu_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            Menu menu = (Menu)sender;
            if (menu.Tag != null && !string.IsNullOrWhiteSpace(menu.Tag.ToString()))
            {
                DoSomething(menu.Tag.ToString());
            }
        }

        private void menuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            if (menuItem.Tag != null && !string.IsNullOrWhiteSpace(menuItem.Tag.ToString()))
            {
                DoSomething(menuItem.Tag.ToString(), menuItem.Header.ToString());
            }
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.Tag != null && !string.IsNullOrWhiteSpace(btn.Tag.ToString()))
            {
                DoSomething(btn.Tag.ToString());
            }
        }

        private void btnSysMsg_Click(object sender, RoutedEventArgs e)
        {
            //SysMsg視窗較大無法放在隱藏Menu視窗中，由後段框架處理（同＋新分頁程式碼）
            I4Framework.Func.SendMessage(this, MessageType.App, "App_ShowSystemMessageWindow", "DockTrader_AppManagerMenu");
        }

        /// <summary>
        /// Clicking the toggle flips its IsChecked, and resyncing from miRtdOff undoes that. RTD
        /// therefore changes only through the frequency items the submenu opens.
        /// </summary>
        private void btnRTDExcel_Click(object sender, RoutedEventArgs e)
        {
            //更新Excel RTD Button的顯示狀態
            UpdateRtdButtonStatus();

            //開啟更新頻率清單
            miUpdateFrequency.IsSubmenuOpen = true;
        }

        /// <summary>
        /// QuoteAPI is assigned by ConnectToTCore. While it is null, each publish throws, and the
        /// catch only logs the error.
        /// </summary>
        public void SetRTDEnable(bool isEnable)
        {
            try
            {
                object objResult = null;
                // Each branch publishes RTDEnable and then saves RTDStatus as Key/Value JSON;
                // objResult is reset before the second publish.
                if (isEnable)
                {
                    //開啟RTD資料流
                    QuoteAPI.TopicPublish("RTDEnable", 1, "1", ref objResult);
                    WriteLog($"send topic RTDEnable strParam=1");

                    //保存 RTDStatus（0/1）
                    string strAppGlobalPermanentDataRTDStatus = @"{""Key"":""RTDStatus"",""Value"":""1""}";
                    objResult = null;
                    QuoteAPI.TopicPublish("App_SetAppGlobalPermanentData", 0, strAppGlobalPermanentDataRTDStatus, ref objResult);
                }
                else
                {
                    //關閉RTD資料流
                    QuoteAPI.TopicPublish("RTDEnable", 1, "0", ref objResult);
                    WriteLog($"send topic RTDEnable strParam=0");

                    //保存 RTDStatus（0/1）
                    string strAppGlobalPermanentDataRTDStatus = @"{""Key"":""RTDStatus"",""Value"":""0""}";
                    objResult = null;
                    QuoteAPI.TopicPublish("App_SetAppGlobalPermanentData", 0, strAppGlobalPermanentDataRTDStatus, ref objResult);

                    //更新RTD button狀態與Menu刷新頻率
                    UpdateRtdMenuItemStatus(int.Parse(miRtdOff.Tag.ToString()));
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", LogStatus.Error);
            }
        }

        /// <summary>
        /// Writes the interval to Excel's options under each Office version key, then saves it and
        /// updates the check marks. The registry is written first, so if the publish throws, for
        /// example because the quote client is null, Excel is already updated but the check marks
        /// are not.
        /// </summary>
        public void SetRTDInterval(int interval)
        {
            try
            {
                //將於Excel之「選項」設定「刷新控制」
                RegistryKey cuOffice = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Office", true);
                if (cuOffice != null)
                {
                    string[] versions = cuOffice.GetSubKeyNames();
                    foreach (string version in versions)
                    {
                        //number sub key (aka office 2002+)
                        double ver;
                        // Only version-number subkeys such as "16.0" qualify; non-numeric names
                        // fail TryParse and are skipped.
                        if (double.TryParse(version, out ver))
                        {
                            //Office/16.0/Excel/Options/RTDThrottleInterval，刷新頻率（毫秒）
                            string optKeyName = cuOffice.OpenSubKey(version).Name + "\\Excel\\Options";
                            // The key name includes the hive name, which Registry.SetValue
                            // requires. An int is stored as a DWORD, and a missing Excel\Options
                            // key is created.
                            Microsoft.Win32.Registry.SetValue(optKeyName, "RTDThrottleInterval", interval);
                            WriteLog($"{optKeyName} RTDThrottleInterval={interval} (ms)");
                        }
                    }
                }

                //保存 RTDThrottleInterval（刷新頻率/毫秒）
                string strAppGlobalPermanentDataRTDThrottleInterval = $@"{{""Key"":""RTDThrottleInterval"",""Value"":""{interval}""}}";
                object objResult = null;
                QuoteAPI.TopicPublish("App_SetAppGlobalPermanentData", 0, strAppGlobalPermanentDataRTDThrottleInterval, ref objResult);

                //更新RTD menu刷新頻率的顯示狀態
                UpdateRtdMenuItemStatus(interval);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", LogStatus.Error);
            }
        }

        /// <summary>
        /// Each call starts a new thread, so the connects do not block the caller, which may be the
        /// UI thread.
        /// </summary>
        public void BeginConnectToTCore()
        {
            System.Threading.Thread myThread = new System.Threading.Thread(new System.Threading.ThreadStart(ConnectToTCore));
            myThread.Start();
        }

        /// <summary>
        /// 連線TCore: the member client (its status shows the masked member ID) and the quote
        /// client the RTD and app-manager topics are published through, connected to the trading
        /// core; each is created once and connected again on a later call.
        /// </summary>
        private void ConnectToTCore()
        {
            try
            {
                // Handlers are attached only when the client is created, so later calls reconnect
                // without subscribing twice.
                if (memberAPI == null)
                {
                    memberAPI = new MemberLoginAPI();
                    memberAPI.OnMemberStatus += MemberAPI_OnMemberStatus;
                }
                Connect(memberAPI);
                if (QuoteAPI == null)
                {
                    QuoteAPI = new GarviRex.LormeLinAPIEx();
                }
                TCoreAPI.Quote.Connect(QuoteAPI);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", LogStatus.Error);
            }
        }

        /// <summary>
        /// CallerMemberName fills caller, so each entry reads "[hash] Caller() msg".
        /// </summary>
        public void WriteLog(string msg = "", LogStatus status = LogStatus.Verbose, [System.Runtime.CompilerServices.CallerMemberName] string caller = "")
        {
            I4Framework.Func.SystemLogger(status, this, $"[{m_hashCode}] {caller}() {msg}");
        }

        /// <summary>
        /// Dispatcher.Invoke runs this on the UI thread, so it works both from the status callback
        /// and from UI handlers.
        /// </summary>
        private void UpdateRtdButtonStatus()
        {
            //檢查Excel RTD開關
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                //btn顯示狀態與miRtdOff.IsChecked相反
                btnRTDExcel.IsChecked = !miRtdOff.IsChecked;
            }));
        }

        /// <summary>
        /// Every item under miUpdateFrequency must be a MenuItem with a numeric Tag, or the cast or
        /// parse throws. Interval 1000 checks only the item tagged 1000, and a value that matches
        /// no tag clears them all.
        /// </summary>
        private void UpdateRtdMenuItemStatus(int interval)
        {
            foreach (MenuItem item in miUpdateFrequency.Items)
            {
                item.IsChecked = (int.Parse(item.Tag.ToString()) == interval);
            }
        }

        /// <summary>
        /// Makes the frequency items act like radio buttons around whichever item was clicked, then
        /// applies the choice. Clicking the 1000 item, for example, enables RTD and sets 1000 ms.
        /// </summary>
        private void miRtdOff_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                //讓mi只可為Checked狀態（0/500/1000/3000）
                mi.IsChecked = true;
                foreach (MenuItem item in miUpdateFrequency.Items)
                {
                    if (item != mi)
                    {
                        item.IsChecked = false;
                    }
                }

                //啟動設定
                if (miRtdOff.IsChecked)
                {
                    //==>off
                    SetRTDEnable(false);
                }
                else
                {
                    //==>500/1000/3000
                    SetRTDEnable(true);
                    SetRTDInterval(int.Parse(mi.Tag.ToString()));
                }

                //更新RTD button狀態
                UpdateRtdButtonStatus();
            }
        }
    }
}
