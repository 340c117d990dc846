/*
 * Builds the title-bar strip of the trading desktop: the clock, the symbol finder, layout commands
 * and launchers for external tools. The constructor reads app properties for font size, menu
 * visibility and layout lock, starts a one-second clock timer, registers for framework messages
 * and starts a background thread that connects the quote client. The clock adds the server time
 * offset, which the quote client reports, to local time. Incoming messages reach
 * OnFrameworkMessageEx, which records the visible layout name, opens the symbol finder, answers
 * time queries and publishes app-manager topics through the quote client. Menu clicks and routed
 * commands turn into framework messages named "DockTrader_…" or "I4_…".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using I4Framework;
using System.Windows.Interop;
using ProductSelector2;
using System.IO;
using TCoreAPI;
using System.Threading;
using System.Runtime.CompilerServices;

namespace LanneLio
{
    /// <summary>
    /// TitleBarMenu.xaml 的互動邏輯
    /// </summary>
    public partial class TitleBarMenu : UserControl
    {
        /// <summary>
        /// Guards the single start of the connection thread in the constructor.
        /// </summary>
        private bool IsRunTCoreCreate = false;
        /// <summary>
        /// Set on the connection thread once the client exists; used for topic publishing and
        /// symbol lookup.
        /// </summary>
        private GarviRex.LormeLinAPIEx QuoteAPI;
        private System.Windows.Threading.DispatcherTimer ShowTimer;
        /// <summary>
        /// Static, so every instance shares one offset; zero until the server reports one, so the
        /// clock shows plain local time at first.
        /// </summary>
        private static TimeSpan m_spanServerTimeDiff;
        private AnnMarquee annMarquee;
        /// <summary>
        /// Caption resource for the chart component, sent as the first field of the new-component
        /// message.
        /// </summary>
        private string strTVChart = "";
        /// <summary>
        /// Launch parameter for the Plus8Dom tool, filled on Loaded from the menu file or the
        /// global data fallback.
        /// </summary>
        private string plus8DomParam = "";
        /// <summary>
        /// Digits that TrimEnd strips from the end of a "TVChart…" parameter.
        /// </summary>
        private char[] num = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

        public ProductSelector2.MainWindow productSelectorWin;
        /// <summary>
        /// Read from "DockWebCef_ChangeOtherComponentsSymbol"; only "1" turns it on.
        /// </summary>
        private bool isChangeOtherComponentSymbol = false;
        /// <summary>
        /// Computed once and used by WriteLog as a prefix, so log lines from different instances
        /// can be told apart.
        /// </summary>
        private int m_hashCode = 0;
        public TitleBarMenu()
        {
            InitializeComponent();

            m_hashCode = this.GetHashCode();
            string strFontSize = "0";
            strFontSize = Func.GetAppGlobalPermanentData("EnableFontSize", "0");
            // The size presets apply only when the global "EnableFontSize" flag is "1".
            if (strFontSize == "1")
            {
                // 1:Small 2:Medium 3：Large
                string strDockTraderFontSize = Func.GetAppGlobalPermanentData("FontSize", strFontSize);
                // "13" stays in use if the stored size is not "1", "2" or "3".
                string sfs = "13";
                // The size lookup falls back to strFontSize, which is "1" here, so an unset size
                // picks Small. Example: stored "2" reads "DockTrader.FontSize.Medium", default
                // "13", giving 13.0.
                switch (strDockTraderFontSize)
                {
                    case "1":
                        sfs = Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString();
                        break;
                    case "2":
                        sfs = Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString();
                        break;
                    case "3":
                        sfs = Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString();
                        break;
                }
                // Double.Parse throws on a non-numeric property value, and that would fail the
                // constructor.
                double _fs = Double.Parse(sfs);

                this.FontSize = _fs;
                Menu1.FontSize = _fs;
                Button1.FontSize = _fs;
                BtnFindSymbol.FontSize = _fs;
                BtnHotUse.FontSize = _fs;
            }
            // 顯示功能選單
            var strShowMenu = Func.GetAppCommonProperty("ShowMenu", "1,1,1,1,1,1,1,1,1").ToString();
            // One flag per top-level submenu by position. Example: "1,0,1" collapses item 1 only;
            // items past the end of the list stay visible.
            string[] showMenuArray = strShowMenu.Split(',');
            // The bound on Items.Count keeps extra flags from indexing past the menu.
            for (int i = 0; i < showMenuArray.Length && i < MenuItem1.Items.Count; i++)
            {
                // Any value other than "1", including an empty field, hides the item.
                if (showMenuArray[i] != "1")
                    (MenuItem1.Items[i] as MenuItem).Visibility = System.Windows.Visibility.Collapsed;
            }
            // 版面鎖定
            if (Func.GetAppCommonProperty("LanneLio.LockLayout", "True").ToString().ToUpper() == "TRUE")
                LockLayout.IsChecked = true;
            else
                LockLayout.IsChecked = false;

            // The Plus8Dom parameter is read on Loaded, not here.
            this.Loaded += TitleBarMenu_Loaded;
            //初始化時鐘
            ShowTimer = new System.Windows.Threading.DispatcherTimer();
            ShowTimer.Tick += new EventHandler(ShowCurTimer);
            // One-second ticks drive ShowCurTimer, which refreshes the clock and the window title.
            ShowTimer.Interval = new TimeSpan(0, 0, 0, 1, 0); //1秒
            ShowTimer.Start();
            isChangeOtherComponentSymbol = Func.GetAppCommonProperty("DockWebCef_ChangeOtherComponentsSymbol", "0").ToString() == "1" ? true : false;
            strTVChart = Func.GetResource("LanneLio.Component.DockWebCef.TVChart", "技術分析").ToString();
            // These registrations route messages with these group names to OnFrameworkMessageEx.
            Func.RegisterMessage(this, "DockTrader_SystemTime");
            Func.RegisterMessage(this, "DockTrader_OpenFindSymbol");
            Func.RegisterMessage(this, "DockTrader_AppManagerMenu");

            Func.RegisterMessage(this, "DockTrader_LayoutChanging");
            Func.RegisterMessage(this, "DockTrader_Visible");
            // 建立行情連線
            if (!IsRunTCoreCreate)
            {
                IsRunTCoreCreate = true;
                // Connecting runs off the UI thread so the constructor does not wait on the
                // network.
                Thread thTCoreCreate = new Thread(new ThreadStart(TCoreCreateThread));
                thTCoreCreate.Start();
            }

        }

        /// <summary>
        /// 建立行情連線: the quote client that gives the server time offset, publishes the
        /// app-manager topics and looks up symbol names, connected to the trading core.
        /// </summary>
        private void TCoreCreateThread()
        {
            try
            {
                var api = new GarviRex.LormeLinAPIEx();
                // The handler is attached before Connect so that an offset reported while
                // connecting reaches it.
                api.OnServerTimeDiff += QuoteAPI_OnServerTimeDiff;
                QuoteAPI = api;
                Quote.Connect(api);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", Define.LogStatus.Error);
            }
        }

        private void TitleBarMenu_Loaded(object sender, RoutedEventArgs e)
        {
            InitPlus8DomParam();
        }

        private void InitPlus8DomParam()
        {
            try
            {
                // Reads the culture-specific menu definition line by line, looking for the first
                // line that holds the marker text.
                using (StreamReader str = new StreamReader(Prop.AppCulturePath + "DockComs\\SystemMenu.xaml"))
                {
                    String line;
                    while ((line = str.ReadLine()) != null)
                    {
                        if (line.Contains("戰鬥閃電II"))
                        {
                            // The line must split into exactly two comma-separated parts; the
                            // parameter is the second part up to its first double quote. Example:
                            // `…,abc" />` gives "abc".
                            var pr = line.Split(',');
                            if (pr.Length != 2)
                                break;

                            var idx = pr[1].IndexOf("\"");
                            if (idx == -1)
                                break;

                            plus8DomParam = pr[1].Substring(0, idx);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", Define.LogStatus.Error);
            }
            finally
            {
                // Runs even after an exception, so a missing file still falls back to the stored
                // "Plus8Dom" value.
                if (string.IsNullOrEmpty(plus8DomParam))
                    plus8DomParam = Func.GetAppGlobalPermanentData("Plus8Dom", "");
            }
        }

        /// <summary>
        /// Group holds the registered message name and MsgData its payload; sender is the component
        /// that sent it.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            switch (Group.ToString())
            {
                case "DockTrader_Visible":
                    // Both this case and the next keep the most recent layout name, which
                    // OpenFindSymbol uses when no workspace is found above this control.
                    m_sLastVisibleLayoutName = MsgData == null ? "" : MsgData.ToString();
                    break;

                case "DockTrader_LayoutChanging":
                    m_sLastVisibleLayoutName = MsgData == null ? "" : MsgData.ToString();
                    break;

                case "DockTrader_OpenFindSymbol":
                    // This control's own broadcasts are ignored.
                    if (sender == this) break;
                    try
                    {
                        // Only string payloads that start with "TVChart" are passed on; their first
                        // field ("TVChart<hash>", before ",<layout>") is later used as SecurityType.
                        if (MsgData != null && MsgData is string && (MsgData as string).StartsWith("TVChart"))
                            OpenFindSymbol(sender, (MsgData as string).Split(',')[0]);
                        else
                            OpenFindSymbol(sender);
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", Define.LogStatus.Error);
                    }
                    break;

                case "DockTrader_SystemTime":
                    // The reply below goes out under this same group name with this control as
                    // sender, and this check keeps it from answering its own reply.
                    if (sender == this) break;
                    try
                    {
                        // The reply is "<sender hash>.<HH:mm:ss>", for example
                        // "12345678.09:30:15", so the asking component can tell which answer is
                        // addressed to it.
                        Func.SendMessage(this, Define.MessageType.WNDMSG, sender.GetHashCode() + "." + tbSysTime.Text, "DockTrader_SystemTime");
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", Define.LogStatus.Error);
                    }
                    break;

                case "DockTrader_AppManagerMenu":
                    if (MsgData == null) break;

                    // The payload is "topic:value". Example: "App_X:abc" publishes topic "App_X"
                    // with "abc"; parts after a second colon are dropped.
                    string[] ss = MsgData.ToString().Split(':');
                    // Export and import are not published; they are turned into the layout
                    // messages and the case ends there.
                    if (ss[0] == "App_ExportLayout")
                    {
                        Func.SendMessage(this, Define.MessageType.WNDMSG, sender.GetHashCode() + "." + tbSysTime.Text, "DockTrader_ExportLayouts");
                        break;
                    }
                    else if (ss[0] == "App_ImportLayout")
                    {
                        Func.SendMessage(this, Define.MessageType.WNDMSG, sender.GetHashCode() + "." + tbSysTime.Text, "DockTrader_ImportLayouts");
                        break;
                    }
                    // TopicPublish takes the app ID by ref, so it is copied into a local object
                    // first.
                    object appId = Prop.AppID;
                    if (ss.Length > 1)
                        QuoteAPI.TopicPublish(ss[0], 0, ss[1], ref appId);
                    else
                        QuoteAPI.TopicPublish(ss[0], 0, "", ref appId);
                    break;
            }
        }
        /// <summary>
        /// Asks for a save path on the desktop, then publishes ss[0] as the topic with the chosen
        /// file path as the value. Cancelling publishes nothing.
        /// </summary>
        private void App_ExportLayout(ref string[] ss)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Title = "桌面匯出";
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                dlg.FileName = "AppLayout_Default.txt";
                dlg.DefaultExt = ".txt";
                dlg.Filter = "Desktop Layout txt (.txt)|*.txt";
                if (dlg.ShowDialog() == true)
                {
                    var fileName = dlg.FileName;
                    WriteLog("App_ExportLayout:" + fileName, Define.LogStatus.Info);
                    object appId = Prop.AppID;
                    QuoteAPI.TopicPublish(ss[0], 0, fileName, ref appId); // App_ExportLayout
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", Define.LogStatus.Error);
                MessageBox.Show(ex.StackTrace);
            }
        }
        /// <summary>
        /// Asks for an existing text file, then publishes ss[0] as the topic with that path as the
        /// value. Cancelling publishes nothing.
        /// </summary>
        private void App_ImportLayout(ref string[] ss)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Title = "桌面匯入";
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                dlg.DefaultExt = ".txt";
                dlg.Filter = "Desktop Layout txt (.txt)|*.txt";
                if (dlg.ShowDialog() == true)
                {
                    var fileName = dlg.FileName;
                    WriteLog("App_ExportLayout:" + fileName, Define.LogStatus.Info);
                    object appId = Prop.AppID;
                    QuoteAPI.TopicPublish(ss[0], 0, fileName, ref appId); // App_ImportLayout
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", Define.LogStatus.Error);
                MessageBox.Show(ex.StackTrace);
            }
        }

        /// <summary>
        /// 建立系統時鐘
        /// </summary>
        public void ShowCurTimer(object sender, EventArgs e)
        {
            // Shown time is local time plus the server offset. Example: offset +3 s and local
            // 09:00:00 shows 09:00:03.
            System.DateTime currenttime = System.DateTime.Now;
            currenttime = currenttime.Add(m_spanServerTimeDiff);
            try
            {
                string strAppCulture = "Postfix." + Prop.AppCulture;

                // The title is the app name resource followed by the culture-specific postfix
                // stored under "Postfix.<culture>".
                string strAppName = Func.GetResource("LanneLio.AppName", "").ToString() + Func.GetAppGlobalPermanentData(strAppCulture, "");

                // The title label is set again on every tick, so changes to the name, postfix or
                // version show within a second.
                Label mainLabel = Prop.MainWindow.FindName("I4F_MainWindowTitle") as Label;
                if (mainLabel != null)
                    mainLabel.Content = strAppName + " [v" + Prop.AppVersion + "]"; //Title
                tbSysTime.Text = currenttime.ToString("HH:mm:ss"); //系統時間
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", Define.LogStatus.Error);
            }
        }

        private void QuoteAPI_OnServerTimeDiff(int iTimeDiff)
        {
            try
            {
                WriteLog(string.Format("OnServerTimeDiff:{0}", iTimeDiff), Define.LogStatus.Info);
                // The offset arrives in seconds; one second is 10,000,000 ticks. The widening cast
                // comes before the multiply because int would overflow beyond about 214 seconds.
                // Example: 3 becomes 30,000,000 ticks, or 3 s.
                m_spanServerTimeDiff = TimeSpan.FromTicks((Int64)iTimeDiff * 10000000);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", Define.LogStatus.Error);
            }
        }

        private void OpenBrowser_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserWindow wbw = new WebBrowserWindow();
            // Called with a null sender from the command path, so the title is then empty.
            wbw.Title = (sender is MenuItem) ? (sender as MenuItem).Header.ToString() : "";
            wbw.Width = 1024;
            wbw.Height = 768;
            // Keeps the window's own default URL when "HelpSite1" is not stored.
            wbw.m_sUrl = Func.GetAppGlobalPermanentData("HelpSite1", wbw.m_sUrl);
            var _window = Application.Current.MainWindow;
            // Placed by half the difference between the main window's size and this control's
            // size, counted from the main window's top-left corner.
            wbw.Left = _window.Left + (_window.Width - this.ActualWidth) / 2; 
            wbw.Top = _window.Top + (_window.Height - this.ActualHeight) / 2;
            wbw.Show();
        }

        private void ImportLayouts_Click(object sender, RoutedEventArgs e)
        {
            // The three layout commands broadcast with no sender and the class name as payload.
            Func.SendMessage(null, Define.MessageType.WNDMSG, GetType().Name, "DockTrader_ImportLayouts");
        }
        private void ExportLayouts_Click(object sender, RoutedEventArgs e)
        {
            Func.SendMessage(null, Define.MessageType.WNDMSG, GetType().Name, "DockTrader_ExportLayouts");
        }
        private void DefaultLayout_Click(object sender, RoutedEventArgs e)
        {
            Func.SendMessage(null, Define.MessageType.WNDMSG, GetType().Name, "DockTrader_DefaultLayout");
        }
        private void ShowMenu_Click(object sender, RoutedEventArgs e)
        {
            Func.SendMessage(null, Define.MessageType.WNDMSG, "", "DockTrader_ComsList_ShowHide");
        }

        private void Plus8Dom_Click(object sender, RoutedEventArgs e)
        {
            // "I4_ExecApp" carries the launch parameter; the Plus8Dom value comes from
            // InitPlus8DomParam.
            Func.SendMessage(this, Define.MessageType.WNDMSG, plus8DomParam, "I4_ExecApp");
        }
        private void IOCTrade_Click(object sender, RoutedEventArgs e)
        {
            var iocTradeParam = Func.GetAppGlobalPermanentData("IOCTrade", "").ToString();
            Func.SendMessage(this, Define.MessageType.WNDMSG, iocTradeParam, "I4_ExecApp");
        }

        private void DomSpreader_Click(object sender, RoutedEventArgs e)
        {
            var iocTradeParam = Func.GetAppGlobalPermanentData("DomSpreader", "").ToString();
            Func.SendMessage(this, Define.MessageType.WNDMSG, iocTradeParam, "I4_ExecApp");
        }

        private void OpenCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        /// <summary>
        /// Maps a string command parameter to the matching click handler, which gets null
        /// arguments; any other parameter does nothing.
        /// </summary>
        private void OpenCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            try
            {
                if (e != null && e.Parameter != null && e.Parameter is string)
                {
                    switch (e.Parameter as string)
                    {
                        case "OpenBrowser":
                            OpenBrowser_Click(null, null);
                            break;
                        case "ImportLayouts":
                            ImportLayouts_Click(null, null);
                            break;
                        case "ExportLayouts":
                            ExportLayouts_Click(null, null);
                            break;
                        case "DefaultLayout":
                            DefaultLayout_Click(null, null);
                            break;
                        case "Plus8Dom":
                            Plus8Dom_Click(null, null);
                            break;
                        case "IOCTrade":
                            IOCTrade_Click(null, null);
                            break;
                        case "DomSpreader":
                            DomSpreader_Click(null, null);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", Define.LogStatus.Error);
            }
        }
        private void Marquee_Click(object sender, RoutedEventArgs e)
        {
            // One AnnMarquee is created on first use and shown again on later clicks.
            if (annMarquee == null)
            {
                annMarquee = new AnnMarquee();
            }
            annMarquee.Show();
        }

        // 功能按鈕
        private void BtnFindSymbol_Click(object sender, RoutedEventArgs e)
        {
            OpenFindSymbol(this);
        }
        private string m_sLastVisibleLayoutName = "";
        /// <summary>
        /// strParam is empty when the finder is opened from the button or by a plain request, and
        /// "TVChart…" when a chart asks for it.
        /// </summary>
        private void OpenFindSymbol(object sender, string strParam = "")
        {
            try
            {
                // A closed WPF window cannot be shown again, so a new selector is built when the
                // old one is gone or no longer loaded.
                if (productSelectorWin == null || !productSelectorWin.IsLoaded)
                {
                    productSelectorWin = new ProductSelector2.MainWindow(true);
                    productSelectorWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    productSelectorWin.Icon = Prop.MainWindow.Icon;
                    try
                    {
                        productSelectorWin.DoSomething(ProductSelector2.MainWindow.DoSomethingType.SetDispatcher, this);
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", Define.LogStatus.Error);
                    }
                }
                // set owner
                Window owner = null;
                string strLayoutName = "";
                // The dialog is owned by the window holding the sender when it is a UI element,
                // otherwise by this control's window.
                var frameworkElement = sender as FrameworkElement;
                if (frameworkElement != null)
                {
                    owner = Window.GetWindow(frameworkElement);
                }
                else
                {
                    owner = Window.GetWindow(this);
                }

                if (owner != null)
                {
                    productSelectorWin.Owner = owner;
                    // The layout name is that of the nearest dock workspace.
                    strLayoutName = GetUserControl1SelectedLayoutName();
                }
                // Falls back to the name from the last visible or layout-changing message.
                if (string.IsNullOrEmpty(strLayoutName))
                    strLayoutName = m_sLastVisibleLayoutName;

                // isOK is cleared before the modal dialog, so a result from an earlier use is not
                // taken as a new one.
                productSelectorWin.isOK = false;
                productSelectorWin.m_dlgType = 0;
                productSelectorWin.Title = Func.GetResource("TWWatchList.k61").ToString();
                productSelectorWin.ShowDialog();
                if (productSelectorWin.isOK)
                {
                    var strSymbol = productSelectorWin.m_symbol;


                    List<string> lstSecName = new List<string>();
                    // Entries are "symbol,name". With several entries the one whose first field
                    // equals the chosen symbol gives the name; with one entry its second field is
                    // taken without a check; with none the name stays empty.
                    lstSecName = Quote.SymbolLookup(QuoteAPI, 0, strSymbol);
                    var strSymbolName = "";
                    if (lstSecName.Count() > 1)
                    {
                        for (int i = 0; i < lstSecName.Count(); i++)
                        {
                            var strTemp = lstSecName[i].Split(',');
                            if (strSymbol == strTemp[0])
                            {
                                strSymbolName = strTemp[1];
                                break;
                            }
                        }
                    }
                    else if (lstSecName.Count() == 1)
                    {
                        strSymbolName = lstSecName[0].Split(',')[1];
                    }
                    // A blank selection sends nothing.
                    if (!string.IsNullOrWhiteSpace(strSymbol) && strSymbol != "")
                    {
                        TCoreAPI.DataObject d = new TCoreAPI.DataObject();
                        d.Symbol = strSymbol;
                        d.SecurityName = strSymbolName;
                        d.Month = productSelectorWin.m_month;
                        // StrParam carries the layout name so that receivers can tell which
                        // workspace the change belongs to.
                        d.StrParam = strLayoutName;

                        if (strParam.StartsWith("TVChart"))
                        {
                            if (isChangeOtherComponentSymbol)//如果勾選即其他畫面也需更換商品，格式：DockWebCef,HHHH
                            {
                                // Trailing digits come off, so "TVChart12345" becomes "TVChart".
                                // Without the flag the full value with the digits is kept.
                                strParam = strParam.TrimEnd(num);//要比傳送短少的數字
                                d.SecurityType = strParam;
                                Func.SendMessage(this, Define.MessageType.WNDMSG, d, "I4_ChangeSymbol");
                            }
                            else
                            {
                                d.SecurityType = strParam;
                                Func.SendMessage(this, Define.MessageType.WNDMSG, d, "I4_ChangeSymbol");
                            }
                        }
                        else
                        {
                            Func.SendMessage(this, Define.MessageType.WNDMSG, d, "I4_ChangeSymbol");
                        }

                        // A component that asked through a message also gets "symbol,name,<its
                        // hash>" so it can match the result to its request.
                        if (sender != null && sender != this)
                        {
                            var strSymbolSecNameLayoutName = strSymbol + "," + strSymbolName + "," + sender.GetHashCode().ToString();
                            Func.SendMessage(this, Define.MessageType.WNDMSG, strSymbolSecNameLayoutName, "DockTrader_OpenFindSymbolResult");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", Define.LogStatus.Error);
            }
        }
        /// <summary>
        /// Looks for the workspace from this control, not from the sender, and returns its
        /// LayoutName, or "" when there is none.
        /// </summary>
        public string GetUserControl1SelectedLayoutName()
        {
            UserControl2 userControl1 = GetUserControl1(this);
            if (userControl1 != null)
            {
                return userControl1.LayoutName;
            }
            return "";
        }
        /// <summary>
        /// Checks the element itself first, so a UserControl2 passed in is returned as it is.
        /// </summary>
        public UserControl2 GetUserControl1(FrameworkElement fe)
        {
            UserControl2 userControl1 = fe as UserControl2;
            if (userControl1 != null)
            {
                return userControl1;
            }

            if (fe == null)//view tree結束
                return null;

            // The search climbs the logical Parent chain and ends with null once the top is passed
            // without finding a workspace.
            return GetUserControl1(fe.Parent as FrameworkElement);//遞回:一層層往上找
        }
        private void ChartTrader_Click(object sender, RoutedEventArgs e)
        {
            // The payload is the chart caption, a comma and the chart address, asking the dock to
            // open a new component.
            Func.SendMessage(this, Define.MessageType.WNDMSG, strTVChart + ",https://chart-dev.example/ss2.tvc/", "DockTrader_NewComponent");
        }



        private TextBlock m_lockTB;
        private TextBlock m_unlockTB;
        /// <summary>
        /// Checked and Unchecked send the same "DockTrader_LockLayout" message with no payload;
        /// only the header differs. Each header TextBlock is built once and reused.
        /// </summary>
        private void LockLayout_Checked(object sender, RoutedEventArgs e)
        {
            Func.SendMessage(null, Define.MessageType.WNDMSG, "", "DockTrader_LockLayout");
            if (m_lockTB == null)
            {
                // While locked, the header shows the unlock caption, so the menu item names the
                // action a click would take.
                m_lockTB = new TextBlock() { Text = "版面解鎖" };
            }
            LockLayout.Header = m_lockTB;

        }
        private void LockLayout_Unchecked(object sender, RoutedEventArgs e)
        {
            Func.SendMessage(null, Define.MessageType.WNDMSG, "", "DockTrader_LockLayout");
            if (m_unlockTB == null)
            {
                m_unlockTB = new TextBlock() { Text = "版面鎖定" };
            }
            LockLayout.Header = m_unlockTB;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Picks the dark or light style dictionary from "AppExtendedResources"; any value
                // other than "Dark" gets light.
                ResourceDictionary myResourceDictionary = new ResourceDictionary();
                if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                    myResourceDictionary.Source = new Uri("/LanneLio;component/Resources/TitleBarMenuDark.xaml", UriKind.Relative);   //Dark
                else
                    myResourceDictionary.Source = new Uri("/LanneLio;component/Resources/TitleBarMenuLight.xaml", UriKind.Relative);   //Light
                this.Resources.MergedDictionaries.Add(myResourceDictionary);
                // Lite menu
                if (Func.GetAppCommonProperty("LanneLio.LiteMenu", "0").ToString() == "1")
                {
                    Menu1.Visibility = System.Windows.Visibility.Collapsed;
                    Menu1.IsEnabled = false;
                    Menu1.Focusable = false;
                }
            }
            catch { }
        }

        /// <summary>
        /// CallerMemberName fills in the calling method's name, so lines read "[&lt;hash&gt;]
        /// Method() message".
        /// </summary>
        public void WriteLog(string msg = "", Define.LogStatus status = Define.LogStatus.Info, [CallerMemberName] string caller = "")
        {
            Func.SystemLogger(status, this, new string[] { string.Format("[{0}] {1}() {2}", m_hashCode, caller, msg) });
        }
    }
}
