/*
 * Hosts a docking workspace that restores a named layout when the control is built, saves it back
 * when the main window closes, and reacts to framework messages. The constructor applies the
 * stored font size, hooks the main window's Closing event and registers seven message groups, then
 * loads the layout through LoadUserLastLayouts2 and LoadXMLLayout2. Loading places one Grid in
 * mainGrid whose first child is a DockingManager; Save_Click2 and AddComponent both rely on that
 * shape. OnFrameworkMessageEx dispatches messages by group string and keeps the last accepted
 * symbol for components that request it.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using I4Framework;
using TCoreAPI;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using Xceed.Wpf.AvalonDock.Themes;
using AvalonDockUtil;
using System.ComponentModel;
using DataObject = TCoreAPI.DataObject;

namespace LanneLio
{
    /// <summary>
    /// UserControl2.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl2 : UserControl
    {
        /// <summary>
        /// Copy of the last symbol accepted through I4_ChangeSymbol; it starts as a new DataObject,
        /// so a DockTrader_RequestLastSymbol that arrives before any change is answered with
        /// default fields.
        /// </summary>
        private DataObject m_LastSymbolObj = new DataObject();
        /// <summary>
        /// Only "1" turns on the font-size handling in the constructor; any other value leaves the
        /// inherited sizes.
        /// </summary>
        private string m_sEnableFontSize = "0";
        /// <summary>
        /// Size level: "1" small, "2" medium, "3" large; any other stored value falls through to
        /// the constructor's "13".
        /// </summary>
        private string m_sFontSize = "2";
      
        private Tool m_tool = new Tool();

        /// <summary>
        /// Stem of the layout file name for load and save, and the data of the DockTrader_
        /// messages; nothing shown assigns it again, so it stays "Master".
        /// </summary>
        private string m_sLayoutName = "Master";
        private Brush BrushDataGridFG;

        /// <summary>
        /// Taken once so that every log line of this instance carries the same tag (see WriteLog).
        /// </summary>
        private int m_hashCode = 0;

        public UserControl2()
        {
            this.InitializeComponent();
            m_hashCode = this.GetHashCode();
            // The stored setting replaces the field, and the field's current value serves as the
            // fallback.
            m_sEnableFontSize = Func.GetAppGlobalPermanentData("EnableFontSize", m_sEnableFontSize);
            if (m_sEnableFontSize == "1")
            {
                m_sFontSize = Func.GetAppGlobalPermanentData("FontSize", m_sFontSize);
                // Used when the level is not 1 to 3. Example: level "2" with no Medium property
                // gives "13", so 13.0 goes to the control and the three menus.
                string sFontSize = "13";
                switch (m_sFontSize)
                {
                    case "1":
                        sFontSize = Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString();
                        break;
                    case "2":
                        sFontSize = Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString();
                        break;
                    case "3":
                        sFontSize = Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString();
                        break;
                }
                // double.Parse throws FormatException on a non-numeric property value, and the
                // constructor does not catch it.
                double nFontSize = double.Parse(sFontSize);
                this.FontSize = nFontSize;
                this.Menu1.FontSize = nFontSize;
                this.Menu2.FontSize = nFontSize;
                this.Menu3.FontSize = nFontSize;
        }
            BrushDataGridFG = Func.GetResource("DataGridFG") as Brush;
            // Closing saves the layout through Save_Click2 before the window goes; the Closed
            // handler does nothing.
            Application.Current.MainWindow.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
            Application.Current.MainWindow.Closed += new EventHandler(MainWindow_Closed);
            Application.Current.MainWindow.Topmost = true;
            // Each group registered here has a matching case in OnFrameworkMessageEx. Registration
            // happens before the layout is loaded.
            Func.RegisterMessage(this, "DockTrader_WriteUserSetting");  //接收View Layout的使用者設定
            Func.RegisterMessage(this, "DockTrader_UpdateTitle");   //接收元件tile更新訊息
            Func.RegisterMessage(this, "DockTrader_GetLayoutName"); //接收要求新的Layout的Name訊息
            Func.RegisterMessage(this, "I4_ChangeSymbol");  //接收要求目前最後的匯率商品
            Func.RegisterMessage(this, "DockTrader_RequestLastSymbol");  //接收新元件傳過來要求目前最後的匯率商品
            Func.RegisterMessage(this, "DockTrader_NewComponent");  //新開交易畫面
            Func.RegisterMessage(this, "ChangeComponent");  //委託管理(016)切換畫面

            // Builds the workspace from the last saved layout, or from a fallback (see
            // LoadXMLLayout2).
            this.LoadUserLastLayouts2();
        }

        /// <summary>The layout this workspace shows.</summary>
        public string LayoutName
        {
            get { return m_sLayoutName; }
        }

        /// <summary>Saves the layout as the user's last one, as at main-window closing.</summary>
        public void SaveUserLastLayout()
        {
            // Takes the same path as main-window closing, with this as sender and no event args.
            this.Save_Click2(this, null);
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Console.WriteLine("MainWindow_Closing");
            // Save errors are logged inside Save_Click2, and e.Cancel is never set, so closing
            // always goes on.
            this.Save_Click2(sender, null);
        }

        /// <summary>
        /// 載入最後的使用配置
        /// </summary>
        private void LoadUserLastLayouts2()
        {
            try
            {
                string sUserLastPath = I4Framework.Prop.AppUsersPath + @"DockLayouts\UserLast\";
                // Only the name and path matter here; LoadXMLLayout2 falls back to the culture's
                // Default folder when UserLast holds no file.
                LoadXMLLayout2(m_sLayoutName, sUserLastPath, false, 0, 0, 0, 0, false, m_sLayoutName);
            }
            catch (Exception e)
            {
                // Failures are dropped here; LoadXMLLayout2 already logs its own errors or shows
                // them.
                e.ToString();
            }
        }

        public void DockManager_LayoutChanging(object sender, EventArgs e)
        {
            // Sent at Send priority with the layout name as data every time the dock manager's
            // layout is about to change.
            Func.SendMessage(this, Define.MessageType.NORMAL_DATA, m_sLayoutName, DispatcherPriority.Send, "DockTrader_LayoutChanging");    //切換元件--要求編輯中的交易元件啟動儲存供未來重建用
        }

        /// <summary>
        /// 管理Dock Manager的卸除同時也要卸除管理的Dock Component的生存周期
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DockManager_Unloaded(object sender, RoutedEventArgs e)    //release memory
        {
            try
            {
                // The DockingManager is handed to m_tool so that it can end the lifetimes of the
                // components it holds.
                m_tool.DockingManagerUnload(sender as DockingManager);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), Define.LogStatus.ERROR);
            }
        }

        /// <summary>
        /// Parses EmptyLayout.xaml as the starting tree and replaces it with the layout file's tree
        /// when that file is found. It then wires events and the theme on the DockingManager and
        /// makes the Grid the only child of mainGrid.
        /// </summary>
        private void LoadXMLLayout2(string layoutName, string layoutPath, bool isPopWindow = false, double dbLeft = 0, double dbTop = 0, double dbWidth = 0, double dbHeight = 0, bool isMax = false, string sSelectLayout = "")
        {
            try
            {
                // This file is required even when a layout file exists: if it is missing, a
                // warning dialog shows and nothing is loaded.
                string emptyLayoutFile = I4Framework.Prop.AppRootPath + "EmptyLayout.xaml";

                if (!System.IO.File.Exists(emptyLayoutFile))
                {
                    string msg = "Can't find " + emptyLayoutFile;
                    WriteLog(msg, Define.LogStatus.LOG);

                    WarningWin win = new WarningWin();
                    win.tbMsg.Text = Func.GetResource("LanneLio.Window1.k04", msg).ToString();
                    win.ShowDialog();
                    return;
                }

                using (FileStream fs = new FileStream(emptyLayoutFile, FileMode.Open, FileAccess.Read))
                {
                    // Stays as the result when no layout file exists, so the workspace still gets
                    // an empty dock.
                    object ui = System.Windows.Markup.XamlReader.Load(fs);
                    string layoutFile = layoutPath + layoutName + ".xml";

                    // Search order for name Master: AppUsersPath +
                    // DockLayouts\UserLast\Master.xml, then AppCulturePath +
                    // DockLayouts\Default\Master.xml, then the empty layout with a log entry.
                    if (!System.IO.File.Exists(layoutFile))
                    {
                        layoutFile = I4Framework.Prop.AppCulturePath + "DockLayouts\\Default\\" + layoutName + ".xml";
                    }

                    if (System.IO.File.Exists(layoutFile))
                    {
                        string layoutDefinition = I4Framework.Prop.AppCulturePath + "DockComs\\";
                        // The DockComs folder is passed along with the layout file as the
                        // definition path.
                        ui = m_tool.GetDockingManagerObjectFromXml(layoutFile, layoutDefinition);
                    }
                    else
                    {
                        string msg = "Can't find " + layoutFile;
                        WriteLog(msg, Define.LogStatus.LOG);
                    }

                    try
                    {
                        // The root must be a Grid with a DockingManager first. Any other shape
                        // throws here, the error is logged and mainGrid keeps its old content,
                        // because clearing comes later.
                        Grid tmpGrid = ui as Grid;
                        DockingManager tmpDockManager = tmpGrid.Children[0] as DockingManager;
                        // Tag lets code holding the manager reach its enclosing Grid.
                        tmpDockManager.Tag = tmpGrid;

                        //管理Dock Manager的卸除同時也要卸除管理的Dock Component的生存周期
                        tmpDockManager.Unloaded += new RoutedEventHandler(DockManager_Unloaded);
                        // Every layout change then broadcasts DockTrader_LayoutChanging.
                        tmpDockManager.LayoutChanging += new EventHandler(DockManager_LayoutChanging);

                        // Only the exact value "Dark" picks the dark theme; any other value, empty
                        // included, gives the light one.
                        if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                        {
                            tmpDockManager.Theme = new ExpressionDarkTheme();
                        }
                        else
                        {
                            tmpDockManager.Theme = new ExpressionLightTheme();
                        }

                        // Removing the previous Grid unloads its DockingManager, which raises
                        // DockManager_Unloaded for it. Keeping a single child is what lets
                        // Children[0] find the layout elsewhere.
                        this.mainGrid.Children.Clear();
                        this.mainGrid.Children.Add(ui as FrameworkElement);

                    }
                    catch (Exception ex)
                    {
                        WriteLog(string.Format("{0}", ex), Define.LogStatus.ERROR);
                    }
                }
            }
            catch (Exception ex)
            {
                // Outer failures, such as the empty layout failing to open or parse, reach the
                // user as a message box.
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Writes the current dock layout to UserLast\&lt;layout name&gt;.xml, the first place
        /// LoadUserLastLayouts2 looks, so the next start restores it. It does nothing when mainGrid
        /// is empty.
        /// </summary>
        private void Save_Click2(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mainGrid.Children.Count > 0)
                {
                    // Assumes the shape that LoadXMLLayout2 built: a Grid whose first child is the
                    // DockingManager.
                    DockingManager myDockManager = (mainGrid.Children[0] as Grid).Children[0] as DockingManager;

                    string savePath = I4Framework.Prop.AppUsersPath + @"DockLayouts\UserLast\";
                    // CreateDirectory builds the whole missing path, so a new user folder works on
                    // first save.
                    if (!System.IO.Directory.Exists(savePath))
                    {
                        System.IO.Directory.CreateDirectory(savePath);
                    }

                    string saveFile = savePath + m_sLayoutName + ".xml";

                    if (System.IO.File.Exists(saveFile))
                    {
                        System.IO.File.Delete(saveFile);
                    }

                    // AvalonDock's XmlLayoutSerializer writes the manager's current panes as XML.
                    XmlLayoutSerializer serializer = new XmlLayoutSerializer(myDockManager);
                    using (StreamWriter writer = new StreamWriter(saveFile))
                    {
                        serializer.Serialize(writer);
                    }
                }
            } catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), Define.LogStatus.ERROR);
            }
        }

        /// <summary>
        /// Adds a component to the current DockingManager, named by name both for lookup and as its
        /// title, with param passed through. Around the add it broadcasts the popup and visibility
        /// messages; it does nothing without a loaded layout.
        /// </summary>
        private void AddComponent(string name, string param = "")
        {
            try
            {
                if (mainGrid.Children.Count > 0)
                {
                    DockingManager myDockManager = (mainGrid.Children[0] as Grid).Children[0] as DockingManager;

                    Func.SendMessage(this, Define.MessageType.NORMAL_DATA, m_sLayoutName, DispatcherPriority.Send, "DockTrader_LayoutChanging");    //切換元件--要求編輯中的交易元件啟動儲存供未來重建用
                    // The new panel pops out of the layout as a floating window; PopupLayoutEnd below closes this.
                    Func.SendMessage(this, Define.MessageType.NORMAL_DATA, m_sLayoutName, "DockTrader_PopupLayoutBegin");
                    // Passed through as given: no docking (false) and an 800 by 600 size.
                    m_tool.AddLayoutAnchorableComponent(myDockManager, name, name, param, false, 800, 600);

                    try
                    {
                        // Its own try keeps a failure in these closing messages from being dropped
                        // silently by the outer handler, which discards errors.
                        Func.SendMessage(this, Define.MessageType.NORMAL_DATA, m_sLayoutName, "DockTrader_PopupLayoutEnd");       //換裝完畢啟動新元件
                        Func.SendMessage(this, Define.MessageType.NORMAL_DATA, m_sLayoutName, "DockTrader_Visible");        //開放繪圖
                    }
                    catch (Exception ex)
                    {
                        WriteLog(string.Format("{0}", ex), Define.LogStatus.ERROR);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Entry point for every registered group; the Group object is read as a string and matched
        /// against the seven cases. Unknown groups and non-string groups fall through unhandled.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            string sGroup = Group as string;
            switch (sGroup)
            {
                case "DockTrader_WriteUserSetting":
                    m_tool.UpdateUserSetting(sender, MsgData);
                    break;
                case "DockTrader_UpdateTitle":
                    m_tool.UpdateTitle(sender, MsgData);
                    break;
                case "DockTrader_GetLayoutName":
                    // Pairs the layout name with the sender's hash code, e.g. "Master,12345678",
                    // which tells which component asked.
                    Func.SendMessage(this, Define.MessageType.NORMAL_DATA, m_sLayoutName + "," + sender.GetHashCode().ToString(), "DockTrader_SetLayoutName");  //要求新的Layout的Name
                    Func.SendMessage(this, Define.MessageType.NORMAL_DATA, m_sLayoutName, "DockTrader_Visible");        //開放繪圖
                    break;
                case "I4_ChangeSymbol":
                    // A null symbol leaves the kept symbol and the stored property unchanged.
                    if (MsgData == null) return;
                    DataObject symbolObj = MsgData as DataObject;

                    //如果查不到有價值的Symbol就中斷不更新,
                    if (symbolObj.Symbol.Contains("\n") || symbolObj.Symbol.Contains(" "))
                    {
                        return;
                    }

                    // Fields are copied into the kept object, not the reference replaced, so the
                    // instance handed out to DockTrader_RequestLastSymbol stays the same and later
                    // changes to the message's object do not reach it.
                    m_LastSymbolObj.Symbol = symbolObj.Symbol;
                    m_LastSymbolObj.Exchange = symbolObj.Exchange;
                    m_LastSymbolObj.Security = symbolObj.Security;
                    m_LastSymbolObj.SecurityName = symbolObj.SecurityName;
                    m_LastSymbolObj.Month = symbolObj.Month;
                    m_LastSymbolObj.Price = symbolObj.Price;
                    m_LastSymbolObj.SecurityType = symbolObj.SecurityType;
                    m_LastSymbolObj.Side = symbolObj.Side;
                    m_LastSymbolObj.CallPut = symbolObj.CallPut;
                    m_LastSymbolObj.StrikePrice = symbolObj.StrikePrice;
                    m_LastSymbolObj.Qty = symbolObj.Qty;

                    m_LastSymbolObj.TradingPrice = symbolObj.TradingPrice;
                    m_LastSymbolObj.ReferencePrice = symbolObj.ReferencePrice;
                    m_LastSymbolObj.UpperLimitPrice = symbolObj.UpperLimitPrice;
                    m_LastSymbolObj.LowerLimitPrice = symbolObj.LowerLimitPrice;

                    // Publishes the symbol text app-wide.
                    Func.SetAppCommonProperty("LanneLio.LastSymbol", m_LastSymbolObj.Symbol.ToString());
                    break;
                case "DockTrader_RequestLastSymbol":
                    // Replies with the kept instance itself, not a copy.
                    Func.SendMessage(this, Define.MessageType.NORMAL_DATA, m_LastSymbolObj, "DockTrader_LastSymbol");   //以相同訊使回應
                    break;
                case "DockTrader_NewComponent":
                    // "name[,param[,layout]]": the DockComs component to open, and the text its Grid
                    // takes as DataContext (a chart's "address symbol"). This workspace shows one
                    // layout, so the layout field can only name it.
                    if (MsgData is string)
                    {
                        // Example: "Chart,TXF" gives AddComponent("Chart", "TXF"), and "Chart"
                        // alone gives an empty param; a third field is not read.
                        string[] sa = (MsgData as string).Split(',');
                        AddComponent(sa[0], sa.Length > 1 ? sa[1] : "");
                    }
                    break;
                case "ChangeComponent":
                    // The order manager's views (016) ask for another view in their place: GName names
                    // the Grid holding both in the view's DockComs file, found up from the sender, and
                    // CName the view in it (by Name: a restored layout keeps the panels' names in its
                    // own scope); the view takes its row from the others there, and GRowH, when given,
                    // the row's height.
                    var cd = MsgData as Dictionary<string, string>;
                    // Walks logical parents upward from the sender. A dictionary that is missing,
                    // or a sender that is not a DependencyObject, skips the search entirely.
                    for (DependencyObject p = sender as DependencyObject; cd != null && p != null; p = LogicalTreeHelper.GetParent(p))
                    {
                        Grid g = p as Grid;
                        if (g == null || g.Name != cd["GName"]) continue;
                        foreach (UIElement view in g.Children)
                        {
                            // Views are matched by FrameworkElement.Name; elements that are not
                            // FrameworkElement never match.
                            if ((view as FrameworkElement)?.Name != cd["CName"]) continue;
                            int row = Grid.GetRow(view);
                            foreach (UIElement c in g.Children)
                                if (Grid.GetRow(c) == row) c.Visibility = c == view ? Visibility.Visible : Visibility.Collapsed;
                            // GRowH uses GridLength text, e.g. "Auto", "2*" or "120".
                            if (cd.ContainsKey("GRowH")) g.RowDefinitions[row].Height = (GridLength)new GridLengthConverter().ConvertFromString(cd["GRowH"]);
                        }
                        // Only the nearest Grid named GName is changed, even if an outer Grid has
                        // the same name.
                        break;
                    }
                    break;

            }
        }

        /// <summary>
        /// 新開交易視窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewCom_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem)
            {
                MenuItem mi = sender as MenuItem;

                // The menu header text is the component name; headers that are not strings open
                // nothing.
                if (mi.Header is string)
                {
                    AddComponent(mi.Header as string);
                }
            }
        }

        /// <summary>Opens the component named by the command parameter (NewComCommand_Executed).</summary>
        public static readonly RoutedCommand NewComCommand = new RoutedCommand("NewComCommand", typeof(UserControl2));

        private void NewComCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command can always run; the checks happen in Executed.
            e.CanExecute = true;
        }

        private void NewComCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Only a string parameter that is not blank opens a component; anything else is
                // ignored without logging.
                if (e != null && e.Parameter != null && e.Parameter is string)
                {
                    string classString = e.Parameter as string;
                    if (!string.IsNullOrWhiteSpace(classString))
                    {
                        AddComponent(classString);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), Define.LogStatus.ERROR);
            }
        }

        /// <summary>
        /// Example: a call from AddComponent logs "[12345678] AddComponent() msg", with
        /// CallerMemberName filling in the caller and m_hashCode telling instances apart.
        /// </summary>
        public void WriteLog(string msg = "", Define.LogStatus status = Define.LogStatus.LOG, [CallerMemberName] string caller = "")
        {
            Func.SystemLogger(status, this, string.Format("[{0}] {1}() {2}", m_hashCode, caller, msg));
        }

    }
}
