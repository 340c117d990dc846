/*
 * Manages a tabbed set of chart views (TechControl) for one panel, keeping the tab strip, a period
 * combo box, drawing-mode toggles and a symbol search box in step with the selected chart. Host
 * messages arrive at OnFrameworkMessageEx, which sends quote-connection status, outside symbol
 * changes, dock-layout visibility and charts coming back from popup windows to addSymbol,
 * ChangeSymbol or per-chart TC_DockMode calls. techlist holds one TechControl per chart tab in tab
 * order, and addTabItem always inserts before the last tab, so TechTab.SelectedIndex indexes
 * techlist directly. main_usercontrol_Loaded creates the control-level MultiMainControl and
 * registers the message groups; a symbol requested before quotes are ready is parked in
 * s_tmpSymbol or m_msglist and replayed by Loaded or by the QuoteConnect status. Unloaded defers
 * its teardown and only unregisters and clears the charts if the control still has no parent once
 * the dispatcher is idle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;

using ValleTix.Controller;
using ValleTix.Components;

using I4Framework;
using static I4Framework.Define;
using Xceed.Wpf.Toolkit;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.IO;
using System.Configuration;
using ValleTix.Components.Base;
using ValleTix.DrawLine;
using TCoreAPI;
using System.Windows.Media.Imaging;

namespace MelneTec
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Prefixes each log entry with this instance's hash code in brackets, for example "[12345]
        /// Loaded", so entries from several chart panels can be told apart; the args are joined
        /// with no separator.
        /// </summary>
        private void SystemLogger(LogStatus status, object owner, params string[] args)
        {
            Func.SystemLogger(status, owner, "[" + this.GetHashCode() + "] " + String.Concat(args));
        }

        /// <summary>
        /// Created in main_usercontrol_Loaded from the parent Grid's setting string. It supplies
        /// quote state, symbol names, global settings and the status and order group names, so most
        /// members here need Loaded to have run first.
        /// </summary>
        private MultiMainControl mainControl;
        /// <summary>
        /// The hosting Window when this control is a window's direct child, otherwise
        /// Prop.MainWindow; it owns the settings dialog and is the window whose title ChangeTitle
        /// edits.
        /// </summary>
        Window mainWindow;
        myWindow m_window;
        TechTypeControl m_typeCtrl;

        /// <summary>
        /// One TechControl per chart tab, kept in the same order as TechTab's items so the selected
        /// tab index can index it; charts shown in popup windows are tracked in poptechlist
        /// instead.
        /// </summary>
        List<TechControl> techlist = new List<TechControl>();
        List<TechControl> poptechlist = new List<TechControl>();

        Dictionary<int, string> mapLine = new Dictionary<int, string>();
        ColorCanvas colorpad = new ColorCanvas();

        /// <summary>
        /// Current drawing mode set by the toolbar: -1 for cross, -2 for pointer.
        /// </summary>
        public int m_lineType = -1;

        /// <summary>
        /// Period given to the next chart that addSymbol creates: type 4 means minutes with
        /// m_interval as the minute count; ChangeSymbol sets both from incoming messages.
        /// </summary>
        int m_type = 4, m_interval = 1;
        string m_symbol = "";
        /// <summary>
        /// Set in Loaded and appended to "CboMinsType_IsEnable" to make a message group that only
        /// this instance listens to.
        /// </summary>
        string hashcode;
        BaseProperty<bool> m_visible;
        /// <summary>
        /// One-second timer started by the reload button; its tick re-enables the button once the
        /// chart's data is ready.
        /// </summary>
        DispatcherTimer m_timerReload;
        List<int> minsList = new List<int>();
        Cursor my_cursor;

        /// <summary>
        /// Group whose messages are handled by the symbol-change tail of OnFrameworkMessageEx
        /// instead of its switch.
        /// </summary>
        string m_GroupName;
        /// <summary>
        /// Last I4_APP_RUN parameters that arrived before the control and quote connection were
        /// ready; replayed by Loaded or QuoteConnect.
        /// </summary>
        string[] m_msglist;
        string s_loadPath = "";
        /// <summary>
        /// Symbol held until the quote connection can resolve its name; cleared once a tab has been
        /// added for it.
        /// </summary>
        string s_tmpSymbol = "";

        /// <summary>
        /// Layout name given by the dock host through DockTrader_SetLayoutName; the dictionary is
        /// used as a set (key equals value) of layout names currently visible.
        /// </summary>
        string m_sMyLayoutName = "";
        Dictionary<string, string> dictVisibleLayout = new Dictionary<string, string>();

        /// <summary>
        /// isLoad becomes true after the first full Loaded pass and gates the QuoteConnect and
        /// I4_APP_RUN handling; m_bInitOK marks that pass so later Loaded events only refresh dock
        /// mode.
        /// </summary>
        bool isLoad = false;
        bool m_bInitOK = false;
        ObservableCollection<SymbolLookupData> symbolList;
        /// <summary>
        /// Maximum number of entries DoSymbolLookup puts in the search drop-down.
        /// </summary>
        int listResultCount = 20;

        public UserControl1()
        {
            InitCtrl();
        }

        /// <summary>
        /// Builds the control and registers for symbol changes on strGroupName, or on
        /// "ChangeSymbol" when none is given.
        /// </summary>
        public UserControl1(string strGroupName)
        {
            InitCtrl();
            if (String.IsNullOrEmpty(strGroupName))
            {
                //["I4_ChangeSymbol"]  Outside sent message
                //["ChangeSymbol"]     Inside sent message
                m_GroupName = "ChangeSymbol";
            }
            else
            {
                m_GroupName = strGroupName;
            }
            // Loaded later sets m_GroupName to "I4_ChangeSymbol" and registers that group too, so
            // from then on only that group reaches the symbol-change tail.
            Func.RegisterMessage(this, m_GroupName, false);
        }

        private void InitCtrl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Writes one global brush setting through mainControl, so it only works after Loaded has
        /// created it; Loaded uses it to apply a colour theme.
        /// </summary>
        public void SetBrushCustomProperty(string strKey, string strValue)
        {
            mainControl.TC_SetGlobalValue(GlobalSettingType.BrushProperty, strKey, strValue);
        }

        /// <summary>
        /// Single entry point for every host message this control registered for. Status messages
        /// from the chart's own MultiMainControl are handled first and always return. Any other
        /// group except m_GroupName goes through the switch below; a symbol change on m_GroupName
        /// for this control's layout opens the symbol unless the Lock button is down.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // A non-string Group gives null here, which matches none of the checks below, so
                // such messages end at the second return.
                String sGroup = Group as String;

                //Receive response from MultiMainControl.  Statusmsg.
                if (sGroup == mainControl.TC_StatusChange)
                {
                    string msg = MsgData.ToString();
                    Func.SystemLogger(LogStatus.Debug, this, mainControl.TC_StatusChange + "-msg-" + msg);
                    // Before isLoad is set nothing happens here; the first Loaded pass handles any
                    // parked symbol itself.
                    if (msg.StartsWith("QuoteConnect"))
                    {
                        Func.SystemLogger(LogStatus.Debug, this, "QuoteConnect:" + s_tmpSymbol);
                        if (isLoad)
                        {
                            {
                                // The ready topic name comes from the app property QUOTEREADY,
                                // with "I4Ready" as default.
                                string ready = Func.GetAppCommonProperty("QUOTEREADY", "I4Ready").ToString();
                                mainControl.PublicTopic(ready, 0, "Ready");
                            }

                            // The parked symbol is used only once its name resolves; otherwise it
                            // stays parked for a later QuoteConnect or Loaded.
                            if (!String.IsNullOrEmpty(s_tmpSymbol))
                            {
                                string sName = GetSymbolName(s_tmpSymbol);
                                if (!String.IsNullOrEmpty(sName))
                                {
                                    m_symbol = s_tmpSymbol;
                                    s_tmpSymbol = "";
                                    addSymbol(m_symbol);
                                }
                            }

                            // Replays stored I4_APP_RUN parameters with the same readiness flags
                            // that the I4_APP_RUN case itself requires.
                            if (m_msglist != null && m_msglist.Length > 0 && mainControl.isQuoteApiConnected && mainControl.isOnSymbolLookupUpdate)
                            {
                                ChangeSymbol(m_msglist);
                            }
                        }
                    }
                    return;
                }

                // Every group other than this control's symbol-change group is handled here and
                // ends with a return.
                if (String.IsNullOrEmpty(m_GroupName) || sGroup != m_GroupName)
                {
                    // For duplicate event
                    if (sGroup == "i3SendTopic")
                        return;
                    string Calling_Group = Group as String;
                    if (Calling_Group != null)
                        switch (Calling_Group)
                        {
                            case "I4_APP_RUN":
                                {
                                    // MsgData must be a string array; any other type makes the
                                    // cast throw into the outer catch. When not ready, only the
                                    // latest parameters are kept.
                                    String[] msgParam = (String[])MsgData;
                                    Func.SystemLogger(LogStatus.Debug, this, mainControl.TC_StatusChange + "-run-" + String.Join(":", msgParam));
                                    if (isLoad && mainControl.isQuoteApiConnected && mainControl.isOnSymbolLookupUpdate)
                                    {
                                        ChangeSymbol(msgParam);
                                    }
                                    else
                                    {
                                        m_msglist = msgParam;
                                    }
                                    break;
                                }
                            //dock plugin's message
                            case "DockTrader_SetLayoutName":
                                {
                                    //if container addchart, the layoutName is still empty, get layoutName first
                                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName) && this.Parent != null && MsgData != null && MsgData is string)
                                    {
                                        string[] msgParam = (MsgData as string).Split(',');
                                        if (msgParam.Length > 1 && msgParam[1] == this.GetHashCode().ToString())
                                        {
                                            m_sMyLayoutName = msgParam[0];
                                            Func.SystemLogger(LogStatus.Debug, this, "DockTrader_SetLayoutName " + MsgData.ToString());

                                            //already loaded, but my user control is set to visible
                                            //it means layout change
                                            if (isLoaded2 && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                                            {
                                                foreach (TechControl item in techlist)
                                                {
                                                    MultiMainControl mainCtrl = item.GetMainCtrl;
                                                    if (mainCtrl != null)
                                                    {
                                                        mainCtrl.TC_DockMode(true);
                                                    }
                                                }
                                            }

                                            //not loaded but in invisible layout
                                            else
                                            {
                                                foreach (TechControl item in techlist)
                                                {
                                                    MultiMainControl mainCtrl = item.GetMainCtrl;
                                                    if (mainCtrl != null)
                                                    {
                                                        mainCtrl.TC_DockMode(false);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                }
                            case "DockTrader_Visible":
                                {

                                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                                    {
                                        // With no known name, the host is asked for it; the answer
                                        // comes back as DockTrader_SetLayoutName.
                                        Func.SendMessage(this, MessageType.Fun, null, "DockTrader_GetLayoutName");
                                    }
                                    if (MsgData == null || !(MsgData is string))
                                        break;
                                    string layoutName = MsgData as string;
                                    // shouldSet turns false when the layout is already in the
                                    // visible set, so a repeated Visible for the same layout does
                                    // not call TC_DockMode(true) again; any layout name, not only
                                    // this control's, is added to the set.
                                    bool shouldSet = true;
                                    if (!string.IsNullOrWhiteSpace(layoutName))
                                    {
                                        if (dictVisibleLayout.ContainsKey(layoutName))
                                        {
                                            shouldSet = false;
                                        }
                                        else
                                        {
                                            dictVisibleLayout[layoutName] = layoutName;
                                        }
                                    }
                                    // Charts are changed only when loaded, parented and the
                                    // message names this control's own layout.
                                    if (isLoaded2 && this.Parent != null && layoutName == m_sMyLayoutName)
                                    {
                                        Func.SystemLogger(LogStatus.Debug, this, "DockTrader_Visible " + m_sMyLayoutName);
                                        if (shouldSet)
                                        {
                                            if (isLoaded2 && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                                            {
                                                foreach (TechControl item in techlist)
                                                {
                                                    MultiMainControl mainCtrl = item.GetMainCtrl;
                                                    if (mainCtrl != null)
                                                    {
                                                        mainCtrl.TC_DockMode(true);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                }
                            case "DockTrader_Invisible":
                                {
                                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                                    {
                                        Func.SendMessage(this, MessageType.Fun, null, "DockTrader_GetLayoutName");
                                    }
                                    if (MsgData == null || !(MsgData is string))
                                        break;
                                    string layoutName = MsgData as string;
                                    if (!string.IsNullOrWhiteSpace(layoutName))
                                    {
                                        // Removing a name that is not in the set does nothing.
                                        dictVisibleLayout.Remove(layoutName);
                                    }
                                    if (isLoaded2 && this.Parent != null && layoutName == m_sMyLayoutName)
                                    {
                                        Func.SystemLogger(LogStatus.Debug, this, "DockTrader_Invisible " + m_sMyLayoutName);
                                        foreach (TechControl item in techlist)
                                        {
                                            MultiMainControl mainCtrl = item.GetMainCtrl;
                                            if (mainCtrl != null)
                                            {
                                                mainCtrl.TC_DockMode(false);
                                            }
                                        }
                                    }
                                    break;
                                }
                            case "DockTrader_PopupLayoutBegin":
                                {
                                    if (MsgData == null || !(MsgData is string))
                                        break;
                                    string layoutName = MsgData as string;
                                    if (!string.IsNullOrWhiteSpace(layoutName) && layoutName == m_sMyLayoutName)
                                    {
                                        // While IsPopup is true, Loaded and Unloaded leave dock
                                        // mode alone for this layout.
                                        IsPopup = true;
                                    }
                                    break;
                                }
                            case "DockTrader_PopupLayoutEnd":
                                {
                                    if (MsgData == null || !(MsgData is string))
                                        break;
                                    string layoutName = MsgData as string;
                                    if (!string.IsNullOrWhiteSpace(layoutName) && layoutName == m_sMyLayoutName)
                                    {
                                        IsPopup = false;
                                    }
                                    break;
                                }
                            case "DockTrader_LayoutChanging":
                                // Read by Unloaded, which then sets m_nDockLayoutChanging to 1 so
                                // the next Loaded skips turning dock mode on; Loaded resets both.
                                IsDockLayoutChanging = true;
                                break;

                            case "TopicForPopWindow":
                                {
                                    // "CloseAll" closes every non-dialog myWindow in the
                                    // application, including ones opened by other instances.
                                    if (MsgData.ToString().Equals("CloseAll"))
                                    {
                                        foreach (Window win in Application.Current.Windows)
                                        {
                                            if (win is myWindow && !((myWindow)win).m_isDialog)
                                            {
                                                win.Close();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise MsgData is a chart coming back from a popup
                                        // window: it gets a tab here and leaves poptechlist. A
                                        // count of 2 means it is the only chart tab besides the
                                        // last tab, so it is selected.
                                        TechControl tc = MsgData as TechControl;
                                        if (tc != null)
                                        {
                                            addTabItem(tc.m_symbol, tc);
                                            poptechlist.Remove(tc);
                                            if (TechTab.Items.Count == 2)
                                            {
                                                TechTab.SelectedIndex = 0;
                                            }
                                        }
                                    }
                                    break;
                                }
                            case "DockTrader_LastSymbol":
                                {
                                    // One-shot: the group is unregistered on the first reply. The
                                    // symbol is used only when there is no chart tab yet (fewer
                                    // than two items).
                                    I4Framework.Func.UnRegisterMessage(this, "DockTrader_LastSymbol");
                                    TCoreAPI.DataObject data = MsgData as TCoreAPI.DataObject;
                                    if (data != null && !string.IsNullOrWhiteSpace(data.Symbol) && TechTab.Items.Count < 2)
                                    {
                                        m_symbol = data.Symbol;
                                        addSymbol(m_symbol);
                                    }
                                    break;
                                }

                            case "DockTrader_OpenFindSymbolResult":
                                if (MsgData != null && MsgData is string)
                                {
                                    // Field 0 is the symbol and field 2 must equal this instance's
                                    // hash code; the symbol replaces the one on the selected chart
                                    // instead of opening a new tab.
                                    string[] msgParam = (MsgData as string).Split(',');

                                    Func.SystemLogger(LogStatus.Debug, this, mainControl.TC_StatusChange + "-run-" + String.Join(":", msgParam[0]));
                                    if (isLoad && mainControl.isQuoteApiConnected && mainControl.isOnSymbolLookupUpdate && msgParam.Length >= 3 && msgParam[2] == this.GetHashCode().ToString())
                                    {
                                        TechControl ctrl = techlist[TechTab.SelectedIndex];
                                        // A chart that is still showing its loading indicator is
                                        // left alone.
                                        if (ctrl.techControl.loadingIndicator.Visibility == Visibility.Visible)
                                            break;
                                        ctrl.ChangeSymbol(msgParam[0], "");
                                    }
                                    else
                                        return;
                                }
                                break;
                        }

                    // Counterpart of cboMinsType_SelectionChanged, which disables the combo; a
                    // bool sent on this instance's own group sets IsEnabled again.
                    if (Group as String == "CboMinsType_IsEnable" + hashcode)
                    {
                        // 解除選單鎖定
                        if (MsgData != null && MsgData is bool)
                            cboMinsType.IsEnabled = (bool)MsgData;
                    }
                    return;
                }
                // On m_GroupName the payload is a DataObject whose StrParam names the target
                // layout; it is ignored while Lock is down, when the symbol is blank, or when it
                // is already the current one. An accepted change opens a new tab instead of
                // replacing the current chart.
                TCoreAPI.DataObject changed = MsgData as TCoreAPI.DataObject;
                if (btn_Lock.IsChecked != true && changed != null && changed.StrParam == m_sMyLayoutName && !string.IsNullOrWhiteSpace(changed.Symbol) && changed.Symbol != m_symbol)
                {
                    m_symbol = changed.Symbol;
                    addSymbol(m_symbol);
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, not the message.
                Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Up, numpad plus and OEM plus zoom by -10 and Down, numpad minus and OEM minus by +10,
        /// matching the plus and minus buttons; Right and Left move the selected chart by one unit.
        /// The keys are marked handled even with no chart open.
        /// </summary>
        private void UserControl1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // 放大
            if (e.Key == Key.Up || e.Key == Key.Add || e.Key == Key.OemPlus)
            {
                if (this.TechTab.SelectedIndex != -1 && techlist.Count > 0)
                {
                    techlist[this.TechTab.SelectedIndex].SetZoomInOut(-10);
                }
                e.Handled = true;
            }
            // 縮小
            else if (e.Key == Key.Down || e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
                if (this.TechTab.SelectedIndex != -1 && techlist.Count > 0)
                {
                    techlist[this.TechTab.SelectedIndex].SetZoomInOut(10);
                }
                e.Handled = true;
            }
            if (e.Key == Key.Right)
            {
                //往右移動一個單位
                if (this.TechTab.SelectedIndex != -1 && techlist.Count > 0)
                {
                    techlist[this.TechTab.SelectedIndex].KeyRight();
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                //往左移動一個單位
                if (this.TechTab.SelectedIndex != -1 && techlist.Count > 0)
                {
                    techlist[this.TechTab.SelectedIndex].KeyLeft();
                }
                e.Handled = true;
            }
        }


        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Skipped when an earlier Closing handler has already cancelled; otherwise only a log
            // entry is written.
            if (e == null || e.Cancel)
                return;

            Func.SystemLogger(LogStatus.Debug, this, "MainWindow_Closing");
        }

        // 增加Symbol 顯示
        private TechControl addTabItem(String symbol, TechControl tc = null)
        {
            TabItem tabItem = new TabItem();

            TextBlock tbtitle = new TextBlock();
            tbtitle.Foreground = Brushes.WhiteSmoke;

            tbtitle.Text = MultiMainControl.TC_getShowSymbol(symbol);
            tbtitle.ToolTip = tbtitle.Text;
            tabItem.Header = tbtitle;
            tabItem.AllowDrop = true;
            tbtitle.Tag = tabItem;

            // A new chart gets Fileindex = Count - 1, which is the index it will hold because it
            // is inserted before the last tab; with only that tab present (Count 1) it gets 0 and
            // is inserted at 0. A passed-in chart keeps its own fields.
            if (tc == null)
            {
                tc = new TechControl();
                tc.m_symbol = symbol;
                tc.m_Fileindex = this.TechTab.Items.Count - 1;
                tc.s_loadPath = s_loadPath;
            }

            // Added to techlist before the tab is inserted so both lists keep the same order.
            techlist.Add(tc);

            // Add tab
            this.TechTab.Items.Insert(this.TechTab.Items.Count - 1, tabItem);

            // Header text is "formula symbol - symbol2" using display symbols, and m_symbolname
            // has the same shape using names; with no formula and no second symbol it is just the
            // display symbol.
            string title = "";
            string title2 = "";
            if (!string.IsNullOrEmpty(tc.Formula))
            {
                title += tc.Formula + " ";
                title2 += tc.Formula + " ";
            }
            title += MultiMainControl.TC_getShowSymbol(tc.m_symbol);
            title2 += GetSymbolName(tc.m_symbol);
            if (!string.IsNullOrEmpty(tc.m_symbol2))
            {
                title += " - " + MultiMainControl.TC_getShowSymbol(tc.m_symbol2);
                title2 += " - " + GetSymbolName(tc.m_symbol2);
            }
            tc.m_symbolname = title2;
            tbtitle.Text = title;
            tbtitle.ToolTip = tbtitle.Text;

            // Content, style and close button are set later at Background priority, so for a
            // moment the tab has a header but no content; the close button and tab point to each
            // other through Tag so btn_close_Click can find the tab.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
            {
                try
                {
                    tc.m_parent = this;
                    tabItem.Content = tc;
                    tabItem.Style = Func.GetResource("CloseTabItemStyle", null) as Style;

                    tabItem.ApplyTemplate();
                    Button btn_close = tabItem.Template.FindName("CloseButton", tabItem) as Button;
                    if (btn_close != null)
                    {
                        btn_close.Click += btn_close_Click;
                        tabItem.Tag = btn_close;
                        btn_close.Tag = tabItem;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
                }
            }));

            // Returns at once, before the deferred part has run.
            return tc;
        }

        /// <summary>
        /// Adds a tab for sName and selects it. isAddTab is held true while the period combo is
        /// set, so cboMinsType_SelectionChanged neither saves the setting nor changes the period of
        /// the new chart; the chart is given m_type and m_interval before it loads.
        /// </summary>
        private void addSymbol(string sName)
        {
            if (!String.IsNullOrWhiteSpace(sName))
            {
                MultiMainControl.GetSymbolMapKey(sName, "", "");

                isAddTab = true;

                TechControl tc = addTabItem(sName);

                // Count - 2 is the new chart's tab, because the last tab always stays after the
                // chart tabs.
                TechTab.SelectedIndex = this.TechTab.Items.Count - 2;

                ChangeTitle();

                int days = 3;
                // Combo index layout: entries 0–7 are the minute intervals from minsList, and 8, 9
                // and 10 are day, week and month. For a non-minute m_type the index is
                // minsList.Count + m_type, so day (0) maps to 8 and month (2) maps to 10. The
                // minute branch selects m_interval's entry (5 minutes is index 3).
                if (m_type == 4)
                {
                    days = mainControl.getDefaultDays(m_type, m_interval);
                    // An interval not in minsList, such as 4, gives IndexOf -1 and leaves the
                    // combo with no selection.
                    this.cboMinsType.SelectedIndex = minsList.IndexOf(m_interval);
                }
                else
                {
                    days = mainControl.getDefaultDays(m_type, m_interval);
                    this.cboMinsType.SelectedIndex = minsList.Count + m_type;
                }
                // The period is applied here directly because isAddTab keeps the combo handler
                // from doing it.
                tc.ChangePeriod(m_type, m_interval, days);
                Func.SystemLogger(LogStatus.Debug, this, "addSymbol:AddTab:" + sName + ":type:" + m_type + ":days:" + days);
                isAddTab = false;

                TechTab.Focus();
            }
        }

        /// <summary>
        /// Reads a period and symbol from host parameters and either opens the symbol, parks it in
        /// s_tmpSymbol, or does nothing.
        /// </summary>
        private void ChangeSymbol(String[] paramAry)
        {
            try
            {
                Func.SystemLogger(LogStatus.Debug, this, "ChangeSymbol called:" + String.Join("", paramAry));
                List<String> tmpParam = new List<String>();
                foreach (String item in paramAry)
                {
                    // "_" placeholders are removed first, so index 3 below is the fourth remaining
                    // parameter.
                    if (item != "_") tmpParam.Add(item);
                }
                paramAry = tmpParam.ToArray();

                if (paramAry.Length > 3)
                {
                    // Field 3 is "symbol&kind&interval": "2330&m&5" gives minutes with interval 5,
                    // "2330&m" gives 1 minute, and any other kind gives type 0 with interval 0.
                    String[] symbols = paramAry[3].Split('&');
                    string symbol = symbols[0];

                    // The period is reset to 1 minute for every message with a field 3, even one
                    // without '&', which then changes nothing else.
                    m_type = 4;
                    m_interval = 1;

                    if (symbols.Length > 1)
                    {
                        if (symbols[1].Equals("m"))
                        {
                            m_type = 4;
                            m_interval = 1;
                            if (symbols.Length == 3)
                            {
                                // A failed parse leaves 0, which is raised to 1, so "2330&m&abc"
                                // gives a 1-minute chart.
                                int.TryParse(symbols[2], out m_interval);
                                if (m_interval < 1)
                                {
                                    m_interval = 1;
                                }
                            }
                        }
                        else
                        {
                            m_type = 0;
                            m_interval = 0;
                        }

                        if (symbol != "")
                        {
                            // IsLoaded here is WPF's own loaded state, separate from isLoad and
                            // isLoaded2.
                            if (this.IsLoaded)
                            {
                                m_symbol = symbol;
                                String name = GetSymbolName(symbol);
                                Func.SystemLogger(LogStatus.Debug, this, "ChangeSymbol:IsLoaded:" + symbol + ":" + name);
                                addSymbol(m_symbol);
                            }
                            else if (mainControl.isQuoteApiConnected && mainControl.isOnSymbolLookupUpdate)
                            {
                                // When quotes are ready but the name does not resolve, the symbol
                                // is dropped; when quotes are not ready it is parked without a
                                // check.
                                if (!String.IsNullOrEmpty(GetSymbolName(symbol)))
                                {
                                    s_tmpSymbol = symbol;
                                }
                                Func.SystemLogger(LogStatus.Debug, this, "ChangeSymbol:QuoteApi Ready:" + s_tmpSymbol);
                            }
                            else
                            {
                                s_tmpSymbol = symbol;
                                Func.SystemLogger(LogStatus.Debug, this, "ChangeSymbol:QuoteApi Not Ready:" + s_tmpSymbol);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private string GetSymbolName(string symbol)
        {
            // Null or empty gives "" without calling mainControl.
            if (!string.IsNullOrEmpty(symbol))
            {
                return mainControl.TC_GetSymbolName(symbol);
            }
            return "";
        }

        private void ChangeImage(RadioButton ctrl, string imageName)
        {
            // Looks up the "Image" element in the radio button's template and swaps its picture;
            // nothing happens when the template has none.
            Image img_find = ctrl.Template.FindName("Image", ctrl) as Image;
            if (img_find != null)
            {
                img_find.Source = Func.GetBitmapImage(ctrl, imageName, true, true);
            }
        }

        // 調整 Window Title
        private void ChangeTitle()
        {

            // Only when hosted directly in a Window: the title is kept up to two characters past
            // the first "-" and the selected header is appended, so "Chart - 2330" keeps "Chart -
            // ".
            if (this.Parent is Window)
            {
                TabItem item = (TabItem)TechTab.SelectedItem;
                String text = mainWindow.Title;
                text = text.Substring(0, text.IndexOf("-") + 2) + item.Header.ToString().Trim();
                mainWindow.Title = text;
            }
        }

        // GetUpDnColor
        private Binding GetUpDnColor(long open, long val)
        {
            // Binds to the global settings source, choosing the colour key by comparing the two
            // values: open 100 and val 105 gives ChartUpColor, 95 gives ChartDnColor, 100 gives
            // ChartParColor.
            Binding bind = new Binding();
            bind.Source = mainControl.TC_GlobalSetDB;

            if (val > open)
            {
                bind.Path = new PropertyPath(GlobalSettingKey.ChartUpColor.ToString());
            }
            else if (val < open)
            {
                bind.Path = new PropertyPath(GlobalSettingKey.ChartDnColor.ToString());
            }
            else
            {
                bind.Path = new PropertyPath(GlobalSettingKey.ChartParColor.ToString());
            }
            return bind;
        }

        // 帶出 TexkBlock TextBinding
        private void TextBinding(TextBlock tb, string strName, IValueConverter conver = null)
        {
            Binding bind = new Binding(strName);
            if (conver != null)
            {
                bind.Converter = conver;
                // The converter receives the selected chart's MultiMainControl as its parameter,
                // so a converter can only be used while a chart tab is selected.
                bind.ConverterParameter = techlist[this.TechTab.SelectedIndex].GetMainCtrl;
            }

            tb.SetBinding(TextBlock.TextProperty, bind);
        }

        #region Button Event

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null) return;

            var item = btn.Tag as TabItem;
            if (item != null)
            {
                // The tab's index in TechTab matches its techlist index; -1 means the tab lives in
                // a popup window's TabControl.
                var index = this.TechTab.Items.IndexOf(item);
                if (index != -1)
                {
                    TechControl ctrl = techlist[index];
                    if (m_symbol == ctrl.m_symbol)
                    {
                        // Clearing m_symbol lets the same symbol arriving later on m_GroupName
                        // open a new tab.
                        m_symbol = "";
                    }
                    // The chart is closed and removed from techlist before the tab is removed,
                    // keeping the two lists aligned.
                    ctrl.TC_Close();
                    techlist.Remove(ctrl);

                    item.Visibility = Visibility.Hidden;
                    item.Content = null;
                    this.TechTab.Items.Remove(item);

                    // The first chart is selected after a close; with no charts left the selection
                    // is left to the TabControl.
                    if (techlist.Count > 0)
                        this.TechTab.SelectedIndex = 0;
                }
                else
                {
                    // For a popup, the window is found through the TabControl's Tag and closed
                    // after its chart is removed from poptechlist and closed.
                    TabControl tc = item.Parent as TabControl;
                    if (tc != null)
                    {
                        TechControl ctrl = item.Content as TechControl;
                        if (ctrl != null)
                        {
                            poptechlist.Remove(ctrl);
                            ctrl.TC_Close();
                            item.Visibility = Visibility.Hidden;
                            item.Content = null;
                            tc.Items.Remove(item);
                            Window win = tc.Tag as Window;
                            if (win != null)
                                win.Close();
                        }
                    }
                }
            }
        }
        private void btn_minus_Click(object sender, RoutedEventArgs e)
        {
            if (this.TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                // +10 zooms out, the same step as the Down key.
                techlist[this.TechTab.SelectedIndex].SetZoomInOut(10);
            }
        }

        private void btn_plus_Click(object sender, RoutedEventArgs e)
        {
            if (this.TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                techlist[this.TechTab.SelectedIndex].SetZoomInOut(-10);
            }
        }

        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            // Ignored while addSymbol is running.
            if (this.TechTab.SelectedIndex != -1 && techlist.Count > 0 && !isAddTab)
            {
                techlist[this.TechTab.SelectedIndex].scrollbar.changeView(mainControl.TC_defaultViews);
            }
        }


        private void btn_find_Click(object sender, RoutedEventArgs e)
        {
            // Created once and reused; it receives the tab control, chart list and combo so it can
            // act on them directly.
            if (m_typeCtrl == null)
            {
                m_typeCtrl = new TechTypeControl(TechTab, techlist, cboMinsType);
            }
            BitmapSource img = Func.GetBitmapImage(m_window, "new2.png", true, true);
            m_typeCtrl.Icon = img;
            m_typeCtrl.ShowDialog();
        }

        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex == -1 || techlist.Count == 0)
                return;
            // The settings window is created once, owned by mainWindow and centred on it, and then
            // reused for each open.
            if (m_window == null)
            {
                m_window = new myWindow();
                m_window.Owner = mainWindow;
                m_window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            BitmapSource img = Func.GetBitmapImage(m_window, "setting.png", true, true);
            m_window.Icon = img;
            m_window.Title = Func.GetResource("MelneTec.k001", null).ToString();

            m_window.ShowDialog();
        }

        /// <summary>
        /// True only for a single symbol (symbol2 empty) starting with one of three prefixes:
        /// ("TC.F.TWF.ABC", "") gives true, while any non-empty symbol2 gives false.
        /// </summary>
        public bool isTWFSymbol(string symbol1, string symbol2)
        {
            if (symbol2.Length > 0) return false;
            if (symbol1.IndexOf("TC.F.TWF.") == 0 || symbol1.IndexOf("TC.O.TWF.") == 0 || symbol1.IndexOf("TC.F2.TWF.") == 0)
                return true;
            return false;
        }
        #endregion

        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                // Replaces the default drag cursors with my_cursor for the whole drag.
                Mouse.SetCursor(my_cursor);
                e.UseDefaultCursors = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void mouse_move(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Keeps the toggle buttons in step with mainControl.TC_DrawLineType: -1 checks cross,
            // -2 checks pointer, any other mode unchecks both; the first two branches only act
            // when the button is not already checked.
            if (mainControl.TC_DrawLineType == -1 &&
                btn_cross.IsChecked != true)
            {
                btn_cross.IsChecked = true;
                Keyboard.Focus(btn_cross);
            }
            else if (mainControl.TC_DrawLineType == -2 &&
                btn_mouse.IsChecked != true)
            {
                btn_mouse.IsChecked = true;
                Keyboard.Focus(btn_mouse);
            }
            else if (mainControl.TC_DrawLineType != -1 &&
                mainControl.TC_DrawLineType != -2)
            {
                btn_cross.IsChecked = false;
                btn_mouse.IsChecked = false;
            }
        }

        #region LineTypeButton
        private void btn_Redo_Click(object sender, RoutedEventArgs e)
        {
            if (this.TechTab.SelectedIndex == -1 || techlist.Count == 0)
                return;

            TechControl ctrl = techlist[this.TechTab.SelectedIndex];
        }

        private void btn_Clear_Click(object sender, RoutedEventArgs e)
        {
            if (this.TechTab.SelectedIndex == -1 || techlist.Count == 0)
                return;

            TechControl ctrl = techlist[this.TechTab.SelectedIndex];
        }

        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            // Only acts when the selected index points to an existing chart.
            if (techlist.Count <= 0 || TechTab.SelectedIndex < 0 || TechTab.SelectedIndex >= techlist.Count)
                return;

            // The button stays disabled until TimerReload_Tick sees the reloaded chart's data
            // ready.
            btn_reload.IsEnabled = false;
            techlist[TechTab.SelectedIndex].TechReload();
            m_timerReload.Start();
        }

        private void TimerReload_Tick(object sender, EventArgs e)
        {
            // While the selection does not point to a chart the tick returns early, so polling
            // continues and the button stays disabled.
            if (TechTab.SelectedIndex < 0 || TechTab.SelectedIndex >= techlist.Count)
                return;
            if (techlist[TechTab.SelectedIndex].TC_IsKDataReady)
            {
                m_timerReload.Stop();
                btn_reload.IsEnabled = true;
            }
        }

        private void MouseButton_Click(object sender, RoutedEventArgs e)
        {
            // Pointer mode (-2) is stored even when no chart exists; Loaded calls this with null
            // arguments when TechTradeMouseType is not "0".
            m_lineType = -2;
            if (this.TechTab.SelectedIndex >= 0 && this.TechTab.SelectedIndex < techlist.Count)
            {
                btn_mouse.IsChecked = true;
                TechControl ctrl = techlist[this.TechTab.SelectedIndex];
                ctrl.setLineType(-2);
                ctrl.GetMainCtrl.TC_DrawCursorType = 0;
            }
        }

        private void CrossButton_Click(object sender, RoutedEventArgs e)
        {
            // Cross mode (-1), also stored even when no chart exists.
            m_lineType = -1;
            if (this.TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                btn_cross.IsChecked = true;
                TechControl ctrl = techlist[this.TechTab.SelectedIndex];
                ctrl.setLineType(-1);
                ctrl.GetMainCtrl.TC_DrawCursorType = 0;
            }
        }
        #endregion LineButton


        private void btn_Lock_Click(object sender, RoutedEventArgs e)
        {
        }

        // 週期與週幾可調動顯示值
        private void cboMinsType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool isSave = true;     // 是否保留週期設定值
            // isSave is always true here and is passed to ChangePeriod so the selected chart keeps
            // the new period.
            if (cboMinsType.SelectedIndex != -1 && !isAddTab)
            {
                // The combo stays disabled until a bool arrives on "CboMinsType_IsEnable" plus
                // this instance's hash code.
                cboMinsType.IsEnabled = false;

                // Save User's Setting
                {
                    // The setting string is '|'-separated, and field 2 holds the combo index. For
                    // example "2330|x|3" becomes "2330|x|9" when week is chosen. With only two
                    // fields, the index is added as field 2.
                    String[] wsSetting = this.DataContext.ToString().Split('|');
                    // A setting string with a single field is not saved.
                    if (wsSetting.Length > 1)
                    {
                        String strTmp = wsSetting[0];
                        if (wsSetting.Length > 2)//has chart setting
                        {
                            wsSetting[2] = cboMinsType.SelectedIndex.ToString();
                            for (int i = 1; i < wsSetting.Length; i++)
                            {
                                strTmp += "|" + wsSetting[i];
                            }
                        }
                        else//default setting
                        {
                            strTmp += "|" + wsSetting[1] + "|" + cboMinsType.SelectedIndex.ToString();
                        }
                        this.DataContext = strTmp;
                        Func.SendMessage(this, MessageType.Fun, strTmp, "DockTrader_WriteUserSetting");
                    }
                }

                // These locals shadow the fields, so the period used for new tabs does not change
                // here; index 3 gives 5 minutes and index 9 gives type 1.
                int m_type = 0, m_interval = 0;
                if (this.cboMinsType.SelectedIndex < minsList.Count)
                {
                    m_type = 4;
                    m_interval = minsList[this.cboMinsType.SelectedIndex];
                }
                else
                {
                    m_type = this.cboMinsType.SelectedIndex - minsList.Count;
                }
                if (TechTab.SelectedIndex >= 0 && TechTab.Items.Count > 0 && techlist.Count > 0 && TechTab.SelectedIndex < techlist.Count)
                {

                    TechControl tcItem = techlist[TechTab.SelectedIndex];
                    // The chart's day count is kept when the period is unchanged; otherwise the
                    // default for the new period is used.
                    int m_days = tcItem.m_day_count_minK;
                    if (m_type != tcItem.m_type || m_interval != tcItem.m_minute_interval)
                    {
                        m_days = mainControl.getDefaultDays(m_type, m_interval);
                    }
                    tcItem.ChangePeriod(m_type, m_interval, m_days, isSave);
                }

            }
        }

        /// <summary>
        /// True while addSymbol sets the combo and applies the period, so the combo handler and
        /// reset button stay idle.
        /// </summary>
        bool isAddTab = false;
        private void main_usercontrol_Loaded(object sender, RoutedEventArgs e)
        {
            // Unloaded clears isLoaded2, so this block runs on the first Loaded and again on each
            // Loaded after an Unloaded, each time creating a new MultiMainControl and registering
            // the groups.
            if (!isLoaded2)
            {
                try
                {
                    if (mainControl == null)
                    {
                        // Only before the first MultiMainControl exists is the combo disabled
                        // here.
                        this.cboMinsType.IsEnabled = false;
                    }
                    hashcode = this.GetHashCode().ToString();
                    // The parent must be a Grid whose DataContext is the setting string.
                    String UserSetting = (this.Parent as Grid).DataContext as String;

                    mainControl = new MultiMainControl(UserSetting, "Chart");
                    Func.RegisterMessage(this, "I4_APP_RUN", false);

                    m_GroupName = "I4_ChangeSymbol";
                    Func.RegisterMessage(this, "I4_ChangeSymbol", false);
                    Func.RegisterMessage(this, "TopicForPopWindow", false);

                    Func.SystemLogger(LogStatus.Debug, this, "RegisterMessage-" + mainControl.TC_StatusChange);
                    Func.RegisterMessage(this, mainControl.TC_StatusChange, false);
                    Func.RegisterMessage(this, "DockTrader_Visible", false);
                    Func.RegisterMessage(this, "DockTrader_Invisible", false);
                    Func.RegisterMessage(this, "DockTrader_PopupLayoutBegin", false);
                    Func.RegisterMessage(this, "DockTrader_PopupLayoutEnd", false);
                    Func.RegisterMessage(this, "DockTrader_SetLayoutName", false);
                    Func.RegisterMessage(this, "DockTrader_LayoutChanging", false);
                    Func.RegisterMessage(this, "DockTrader_OpenFindSymbolResult", false);
                    Func.RegisterMessage(this, "CboMinsType_IsEnable" + hashcode, false);

                    this.PreviewKeyDown += UserControl1_PreviewKeyDown;
                    this.MouseMove += mouse_move;
                    Prop.MainWindow.Closing += MainWindow_Closing;
                    Func.RegisterMessage(this, mainControl.TC_OrderMsg, false);


                    // 選單上填上 Mins有哪些 
                    minsList = new List<int> { 1, 2, 3, 5, 10, 15, 30, 60 };
                    // Items are added only while the combo is empty, so repeated runs do not add
                    // them twice.
                    if (cboMinsType.Items.Count == 0)
                    {
                        String temp = Func.GetResource("MelneTec.TechTypeControl.cbo_Period.k001", "Mins").ToString();
                        foreach (int item in minsList)
                            cboMinsType.Items.Add(string.Format("{0} {1}", item, temp));

                        temp = Func.GetResource("MelneTec.TechTypeControl.cbo_Period.k002", "Day").ToString();
                        cboMinsType.Items.Add(string.Format("{0} {1}", 1, temp));
                        temp = Func.GetResource("MelneTec.TechTypeControl.cbo_Period.k003", "Week").ToString();
                        cboMinsType.Items.Add(string.Format("{0} {1}", 1, temp));
                        temp = Func.GetResource("MelneTec.TechTypeControl.cbo_Period.k004", "Month").ToString();
                        cboMinsType.Items.Add(string.Format("{0} {1}", 1, temp));
                    }

                    tabItem_add.ApplyTemplate();
                    btn_Lock.Visibility = System.Windows.Visibility.Visible;
                    // The reload timer gets one-second ticks and TimerReload_Tick as handler.
                    m_timerReload = new DispatcherTimer();
                    m_timerReload.Interval = TimeSpan.FromSeconds(1);
                    m_timerReload.Tick += TimerReload_Tick;

                    Text_Contract.Populating += Text_Contract_Populating;
                    Text_Contract.DropDownClosing += Text_Contract_DropDownClosing;
                    Text_Contract.PreviewKeyDown += Text_Contract_PreviewKeyDown;

                    // New empty result list bound to the search box.
                    symbolList = new ObservableCollection<SymbolLookupData>();
                    Text_Contract.DataContext = symbolList;
                }
                catch (Exception ex)
                {
                    SystemLogger(LogStatus.Error, this, ex.StackTrace);
                }
            }
            isLoaded2 = true;
            try
            {
                //for the tab has over 4 items
                ScrollViewer sv2 = TechTab.Template.FindName("scv", TechTab) as ScrollViewer;
                if (sv2 != null)
                    sv2.Visibility = System.Windows.Visibility.Collapsed;

                // On any Loaded after the first full pass, only dock mode and the layout-name
                // request are handled before returning.
                if (m_bInitOK)
                {
                    // Dock mode is turned on only when not popped out, the layout is known and
                    // visible, and this Loaded does not follow a layout change.
                    if (!IsPopup && !string.IsNullOrWhiteSpace(m_sMyLayoutName) && dictVisibleLayout.ContainsKey(m_sMyLayoutName) && m_nDockLayoutChanging != 1)
                    {
                        foreach (TechControl item in techlist)
                        {
                            MultiMainControl mainCtrl = item.GetMainCtrl;
                            if (mainCtrl != null)
                            {
                                mainCtrl.TC_DockMode(true);
                            }
                        }
                    }

                    m_nDockLayoutChanging = 0;
                    IsDockLayoutChanging = false;

                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        Func.SendMessage(this, MessageType.Fun, null, "DockTrader_GetLayoutName");
                    }

                    return;
                }
                else
                {
                    m_bInitOK = true;
                }
                Func.SystemLogger(LogStatus.Debug, this, "Loaded");


                if (this.Parent is Window)
                {
                    mainWindow = this.Parent as Window;
                }
                else
                {
                    mainWindow = Prop.MainWindow;
                }

                mainControl.TC_SetGlobalBinding(mainWindow, Control.BackgroundProperty, GlobalSettingKey.ChartBackground);
                mainControl.TC_SetGlobalBinding(this, Control.BackgroundProperty, GlobalSettingKey.ChartBackground);
                // A TechTradeMouseType other than "0" starts in pointer mode.
                if (Func.GetAppCommonProperty("TechTradeMouseType", "0").ToString() != "0")
                    MouseButton_Click(null, null);

                isLoad = true;

                m_visible = mainControl.TC_getGlobalBinding(GlobalSettingType.BooleanProperty, "Order_Canvas", "true") as BaseProperty<bool>;
                Binding binding = new Binding("Value");
                binding.Source = m_visible;

                // Line class 7 is created by reflection from the engine's (ValleTix) DrawPath type when
                // MultiMainControl does not already have one. If the type is missing, the rest of
                // Loaded is skipped.
                if (mainControl.TC_DrawLineClass(7) == null)
                {
                    // Splitting and rejoining gives the assembly name "ValleTix" and the full type
                    // name; a failed assembly load throws into the outer catch, which also skips
                    // the rest of Loaded.
                    string[] path = "ValleTix.DrawLine.DrawPath".Split('.');
                    var assembly = System.Reflection.Assembly.Load(path[0]);
                    Type tempType = null;
                    string sPath = path[0];
                    for (int i = 1; i < path.Length; i++)
                    {
                        sPath += "." + path[i];
                    }
                    tempType = assembly.GetType(sPath);
                    if (tempType == null) return;
                    var obj = Activator.CreateInstance(tempType) as BaseDrawLine;
                    if (obj != null)
                        mainControl.TC_AddLineClass(7, obj);
                }

                // Ready is published here only when already connected; otherwise QuoteConnect
                // publishes it later.
                if (mainControl.isQuoteApiConnected)
                {
                    string ready = Func.GetAppCommonProperty("QUOTEREADY", "I4Ready").ToString();
                    mainControl.PublicTopic(ready, 0, "Ready");
                }
                Func.SystemLogger(LogStatus.Debug, this, "load:" + s_tmpSymbol);
                // A parked symbol takes precedence over stored run parameters; if its name does
                // not resolve yet, it stays parked.
                if (!String.IsNullOrEmpty(s_tmpSymbol))
                {
                    if (mainControl.isQuoteApiConnected && !String.IsNullOrEmpty(GetSymbolName(s_tmpSymbol)))
                    {
                        m_symbol = s_tmpSymbol;
                        s_tmpSymbol = "";
                        addSymbol(m_symbol);
                    }
                }
                else if (m_msglist != null && m_msglist.Length > 0 && mainControl.isQuoteApiConnected && mainControl.isOnSymbolLookupUpdate)
                {
                    ChangeSymbol(m_msglist);
                }
                // The theme check compares the app-wide current theme with the one last applied.
                lock (this)
                {
                    string myPreValue = Func.GetAppCommonProperty("PreAppExtendedResources", "").ToString();
                    string myValue = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
                    Func.SystemLogger(LogStatus.Debug, this, "Loaded 1 : PreAppExt=" + myPreValue + " AppExt=" + myValue);
                    if (!string.IsNullOrWhiteSpace(myValue) && myPreValue != myValue)
                    {
                        try
                        {
                            string brushStyle = "LightColor";
                            // "Dark" selects DeepColor and anything else LightColor; the value is
                            // colon-separated and needs at least nine fields, which map in order
                            // onto the nine brush keys, so a shorter value is ignored.
                            if (myValue == "Dark") brushStyle = "DeepColor";
                            string brushValue = Func.GetAppCommonDefaultProperty(brushStyle, "").ToString();
                            string[] brushArray = brushValue.Split(':');
                            Func.SystemLogger(LogStatus.Debug, this, "Loaded 2 : ColorStyle=" + brushStyle + " ColorValue=" + brushValue);
                            if (brushArray.Length > 8)
                            {
                                SetBrushCustomProperty("ChartUpColor", brushArray[0]);
                                SetBrushCustomProperty("ChartDnColor", brushArray[1]);
                                SetBrushCustomProperty("ChartParColor", brushArray[2]);
                                SetBrushCustomProperty("ChartBackground", brushArray[3]);
                                SetBrushCustomProperty("ChartFontColor", brushArray[4]);
                                SetBrushCustomProperty("ChartBorderColor", brushArray[5]);
                                SetBrushCustomProperty("TitleColor", brushArray[6]);
                                SetBrushCustomProperty("GridLineColor", brushArray[7]);
                                SetBrushCustomProperty("CrossLineColor", brushArray[8]);
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
                        }
                    }

                    // Writing the current theme back as the last applied value makes later loads
                    // skip this block until the theme changes again; the two reads after it only
                    // feed the log.
                    Func.SetAppCommonProperty("PreAppExtendedResources", myValue);
                    myPreValue = Func.GetAppCommonProperty("PreAppExtendedResources", "").ToString();
                    myValue = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
                    Func.SystemLogger(LogStatus.Debug, this, "Loaded 3 : PreAppExt=" + myPreValue + " AppExt=" + myValue);
                }

                if (this.Parent != null && this.Parent is Grid)
                {
                    // The symbol is the first comma entry of the first '|' field: "2330,1101|x|3"
                    // gives "2330".
                    String[] syms = (((this.Parent as Grid).DataContext) as String).Split('|')[0].Split(',');
                    String symbol = "";
                    if (syms.Length > 0) symbol = syms[0];

                    if (string.IsNullOrWhiteSpace(symbol))
                    {
                        // With no stored symbol, the host is asked for the last symbol, which
                        // arrives once as DockTrader_LastSymbol.
                        I4Framework.Func.RegisterMessage(this, "DockTrader_LastSymbol", false);
                        I4Framework.Func.SendMessage(this, MessageType.Fun, null, "DockTrader_RequestLastSymbol");
                    }
                    else
                    {
                        // Fewer than two items means no chart tab exists yet, so one is added;
                        // otherwise the selected chart switches to the stored symbol when it
                        // differs.
                        if (TechTab.Items.Count < 2)
                        {
                            m_symbol = symbol;
                            addSymbol(symbol);
                        }
                        else if (symbol != m_symbol)
                        {
                            if (techlist.Count > 0)
                            {
                                m_symbol = symbol;
                                MultiMainControl.GetSymbolMapKey(symbol, "", "");
                                TabItem item = (TabItem)TechTab.SelectedItem;
                                TechControl ctrl = techlist[TechTab.SelectedIndex];
                                ctrl.m_symbolname = GetSymbolName(m_symbol);
                                ctrl.ChangeSymbol(m_symbol, "");
                            }
                        }
                    }

                }
                // Same dock-mode rule as in the later-Loaded branch above.
                if (!IsPopup && !string.IsNullOrWhiteSpace(m_sMyLayoutName) && dictVisibleLayout.ContainsKey(m_sMyLayoutName) && m_nDockLayoutChanging != 1)
                {
                    foreach (TechControl item in techlist)
                    {
                        MultiMainControl mainCtrl = item.GetMainCtrl;
                        if (mainCtrl != null)
                        {
                            mainCtrl.TC_DockMode(true);
                        }
                    }
                }

                // The layout-change markers are reset so the next Loaded behaves normally.
                m_nDockLayoutChanging = 0;
                IsDockLayoutChanging = false;

                if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                {
                    Func.SendMessage(this, MessageType.Fun, null, "DockTrader_GetLayoutName");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }
        }

        bool Text_Contract_IsFocused = false;

        private void main_usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
            // Charts leave dock mode unless the layout is popped out or being changed; during a
            // change, m_nDockLayoutChanging tells the next Loaded to skip turning dock mode back
            // on.
            isLoaded2 = false;
            if (!IsPopup && !IsDockLayoutChanging)
            {
                foreach (TechControl item in techlist)
                {
                    MultiMainControl mainCtrl = item.GetMainCtrl;
                    if (mainCtrl != null)
                    {
                        mainCtrl.TC_DockMode(false);
                    }
                }
            }

            if (IsDockLayoutChanging)
            {
                m_nDockLayoutChanging = 1;
            }
            // Deferred to ContextIdle so a control being moved to a new parent already has one;
            // only a control still without a parent is torn down.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                new ThreadStart(() =>
                {
                    try
                    {
                        if (this.Parent == null)
                        {
                            Func.UnRegisterMessage(this, mainControl.TC_OrderMsg);
                            Func.UnRegisterMessage(this, "I4_APP_RUN");
                            if (!String.IsNullOrEmpty(m_GroupName))
                            {
                                Func.UnRegisterMessage(this, m_GroupName);
                            }
                            Func.UnRegisterMessage(this, "i3SendTopic");
                            Func.UnRegisterMessage(this, mainControl.TC_StatusChange);
                            Func.UnRegisterMessage(this, "DockTrader_LastSymbol");
                            Func.UnRegisterMessage(this, "DockTrader_Visible");
                            Func.UnRegisterMessage(this, "DockTrader_Invisible");
                            Func.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
                            Func.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
                            Func.UnRegisterMessage(this, "DockTrader_SetLayoutName");  //when addchart, it is the only way to get the layout name
                            Func.UnRegisterMessage(this, "DockTrader_LayoutChanging");
                            Func.UnRegisterMessage(this, "DockTrader_OpenFindSymbolResult");


                            // Each chart's MultiMainControl is cleared and techlist emptied.
                            foreach (TechControl techCtrl in techlist)
                            {
                                MultiMainControl mainCtrl = techCtrl.GetMainCtrl;
                                if (mainCtrl != null)
                                {
                                    mainCtrl.TC_Clear();
                                }
                            }
                            techlist.Clear();
                            foreach (TechControl techCtrl in poptechlist)
                            {
                                Func.SystemLogger(LogStatus.Debug, this, "ClosePoptech - Begin");
                                // A popup chart's window is read from its Tag, hidden before the
                                // chart is cleared and closed afterwards.
                                myWindow win = (myWindow)techCtrl.Tag;
                                if (win != null)
                                    win.Hide();
                                MultiMainControl mainCtrl = techCtrl.GetMainCtrl;
                                if (mainCtrl != null)
                                {
                                    mainCtrl.TC_Clear();
                                }
                                if (win != null)
                                    win.Close();
                                Func.SystemLogger(LogStatus.Debug, this, "ClosePoptech - End");
                            }
                            poptechlist.Clear();
                            // A full forced collection runs after the charts are released.
                            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Debug, this, ex.StackTrace);
                    }
                }));
        }

        /// <summary>
        /// isLoaded2 is true from the start of Loaded until Unloaded; IsPopup and
        /// IsDockLayoutChanging are set by dock messages; m_nDockLayoutChanging is 1 only between
        /// an Unloaded during a layout change and the next Loaded.
        /// </summary>
        bool isLoaded2 = false;
        bool IsPopup = false;
        bool IsDockLayoutChanging = false;
        int m_nDockLayoutChanging = 0;

        private void Text_Contract_TextChanged(object sender, RoutedEventArgs e)
        {
        }
        private void Text_Contract_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            try
            {
                var ctrl = sender as AutoCompleteBox;
                if (ctrl != null)
                {
                    // A double-click selects all text in the search box's inner "Text" element.
                    var textbox = FindVisualChildNamed<TextBox>(ctrl, "Text");
                    if (textbox != null)
                    {
                        textbox.SelectAll();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant of the requested
        /// type with the given Name; any exception during the walk gives null.
        /// </summary>
        private childItem FindVisualChildNamed<childItem>(DependencyObject obj, string theName) where childItem : DependencyObject
        {
            DependencyObject child;
            childItem childOfChild;
            try
            {
                for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
                {
                    child = VisualTreeHelper.GetChild(obj, i);

                    if (child != null && child as childItem != null && ((TextBox)child).Name == theName)
                    {
                        return (childItem)child;
                    }
                    else
                    {
                        // Children that do not match are searched recursively before moving on to
                        // the next sibling.
                        childOfChild = FindVisualChildNamed<childItem>(child, theName);

                        if (childOfChild != null)
                            return childOfChild;
                    }
                }

                return null;
            }
            catch (Exception)
            {

                return null;
            }
        }
        private void Text_Contract_LostFocus(object sender, RoutedEventArgs e)
        {
            Text_Contract_IsFocused = false;
        }
        private void Text_Contract_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                // Set here and cleared in Text_Contract_LostFocus; the text is also selected in
                // full on focus.
                Text_Contract_IsFocused = true;
                var ctrl = sender as AutoCompleteBox;
                if (ctrl != null)
                {
                    var textbox = FindVisualChildNamed<TextBox>(ctrl, "Text");
                    if (textbox != null)
                    {
                        textbox.SelectAll();
                    }
                }
            }
            catch (Exception ex)
            {

                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void btnSearch_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // The host's symbol finder answers with DockTrader_OpenFindSymbolResult, which carries
            // this instance's hash code.
            I4Framework.Func.SendMessage(this, MessageType.Fun, null, "DockTrader_OpenFindSymbol");
        }

        private void Text_Contract_Populating(object sender, PopulatingEventArgs e)
        {
            // Each time the search box needs suggestions, the current text is looked up.
            DoSymbolLookup(Text_Contract.Text, true);
        }

        public void DoSymbolLookup(string symbol, bool istyping = true)
        {
            try
            {
                List<String> lookup = null;

                // Nothing happens without a quote API.
                if (mainControl.QuoteAPI == null) return;
                if (symbol != "")
                {
                    lookup = TCoreAPI.Quote.SymbolLookup(mainControl.QuoteAPI, (int)mainControl.m_loginType, symbol);
                }
                // When the text contains one of the two written forms of this character, the
                // lookup is repeated with the other form and the results are appended.
                if (symbol.IndexOf("台") >= 0)
                {
                    lookup.AddRange(TCoreAPI.Quote.SymbolLookup(mainControl.QuoteAPI, (int)mainControl.m_loginType, symbol.Replace("台", "臺")));
                }
                else if (symbol.IndexOf("臺") >= 0)
                {
                    lookup.AddRange(TCoreAPI.Quote.SymbolLookup(mainControl.QuoteAPI, (int)mainControl.m_loginType, symbol.Replace("臺", "台")));
                }

                if (istyping)
                {
                    // An empty result, or a first entry containing "(null)", clears the list and
                    // closes the drop-down.
                    if (lookup == null || lookup.Count == 0 || lookup[0].ToLower().Contains("(null)"))
                    {
                        symbolList.Clear();
                        Text_Contract.IsDropDownOpen = false;
                    }
                    else
                    {
                        try
                        {
                            symbolList.Clear();
                            // Entries are "id,name". IDs containing "^" or "HOT" are skipped and
                            // index grows, so they do not count toward listResultCount; with three
                            // such entries among the first 23, 20 are shown. Entries with fewer
                            // than two fields are skipped but still count.
                            for (int index = listResultCount, i = 0; i < lookup.Count && i < index; i++)
                            {
                                String[] item = lookup[i].Split(',');
                                if (item.Length > 1)
                                {
                                    //排除重複的代號
                                    if (item[0].Contains("^") || item[0].Contains("HOT"))
                                    { index++; continue; }

                                    SymbolLookupData data = new SymbolLookupData(item[0], item[1]);

                                    symbolList.Add(data);
                                }
                            }
                            // The drop-down is opened only when at least one lookup entry was
                            // processed.
                            if (!Text_Contract.IsDropDownOpen)
                            {
                                Text_Contract.IsDropDownOpen = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        private void Text_Contract_DropDownClosing(object sender, RoutedPropertyChangingEventArgs<bool> e)
        {
            //點時 觸發
            try
            {
                // Picking an entry sends its ID to the first chart in techlist, not necessarily
                // the selected one, at Background priority.
                if (Text_Contract.SelectedItem == null) return;

                SymbolLookupData item = Text_Contract.SelectedItem as SymbolLookupData;

                if (item.ID != null && item.ID != "")
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        string symbol = item.ID;
                        if (this.techlist.Count > 0)
                            this.techlist[0].ChangeSymbol(symbol, "");
                    }));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Text_Contract_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            try
            {
                // Enter and every other key both leave the event unhandled.
                switch (e.Key)
                {
                    case Key.Enter:

                        break;
                    default:
                        return;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
