/*
 * Hosts a docked WPF widget that lists two-leg option pairs in a DataGrid and prices each pair
 * from live quotes. The constructor registers dock-layout messages and starts a thread that
 * creates and connects the quote client. OnFrameworkMessageEx tracks which layout is shown and
 * queues visibility notices; doStatus later drains them to subscribe or unsubscribe the selector's
 * pairs. Classification notices rebuild a SymbolGroup tree for the selector. Each option quote
 * updates the working OptionData for its first leg and enqueues the symbol; UpdateOptionSpread
 * then copies the results into the bound rows. Price buttons open the order box and broadcast the
 * chosen pair.
 */
using I4Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using TCoreAPI;
using BraroVan;
using TWBatchOrderBox;

namespace TWOptionSpread
{
    public partial class TWOptionSpreadControl : UserControl, IDisposable
    {
        public static int INT_NO_VALUE = int.MinValue;
        /// <summary>
        /// Quote client shared by every thread here: set by InitQuoteAPI, set to null first thing
        /// in ReleaseQuoteAPI, and tested for null before each subscribe, unsubscribe and
        /// reconnect.
        /// </summary>
        public GarviRex.LormeLinAPIEx QuoteAPI;
        private bool bFirstLoaded;
        /// <summary>
        /// True between Loaded and Unloaded; while it is false, visibility messages still update
        /// dictVisibleLayout but queue nothing.
        /// </summary>
        private bool isLoaded2;
        /// <summary>
        /// Name of the dock layout hosting this control. It stays empty until it is found in the
        /// visual tree or supplied through DockTrader_SetLayoutName, and it is compared with the
        /// layout names that dock messages carry.
        /// </summary>
        private string m_sMyLayoutName = "";
        /// <summary>
        /// Set and cleared by the popup begin and end messages that name this control's layout.
        /// </summary>
        private bool IsPopup;
        /// <summary>
        /// Set of layout names currently reported visible; key and value are the same name. A
        /// Visible for a name already present counts as a repeat, Invisible removes the name, and
        /// doStatus checks it again before acting.
        /// </summary>
        private Dictionary<string, string> dictVisibleLayout = new Dictionary<string, string>();
        /// <summary>
        /// Raised by DockTrader_LayoutChanging and reset on Loaded; Unloaded copies it into
        /// m_nDockLayoutChanging.
        /// </summary>
        private bool IsDockLayoutChanging;
        private int m_nDockLayoutChanging;
        private List<string> list_Classifications = new List<string>();
        /// <summary>
        /// Group name for each classified symbol, in discovery order, rebuilt on each
        /// classification update; a name repeats once for every symbol in its group.
        /// </summary>
        private List<string> list_Group = new List<string>();
        /// <summary>
        /// Group name to its symbols, with the reverse map below. Both are cleared and refilled
        /// together by QuoteAPI_OnSymbolClassificationsUpdate, and the reverse map supplies
        /// SecurityName for I4_ChangeSymbol.
        /// </summary>
        public Dictionary<string, List<string>> dict_GroupToSymbol = new Dictionary<string, List<string>>();
        public Dictionary<string, string> dict_SymbolToGroup = new Dictionary<string, string>();
        /// <summary>
        /// Symbols whose quotes changed, waiting for UpdateOptionSpread to copy their pair results
        /// to the grid rows; the same symbol can be queued many times.
        /// </summary>
        public ConcurrentQueue<string> queue = new ConcurrentQueue<string>();
        /// <summary>
        /// Root of the group tree that AddGroupList builds from dotted group names.
        /// </summary>
        public SymbolGroup BaseGroup;
        public Dictionary<string, string> dict_SelectGroupStmbol = new Dictionary<string, string>();
        /// <summary>
        /// Rows bound to the DataGrid in the constructor.
        /// </summary>
        public ObservableCollection<OptionData> optionShowDatas = new ObservableCollection<OptionData>();
        /// <summary>
        /// Grid row object for each first-leg symbol; UpdataShowData copies computed values into
        /// it.
        /// </summary>
        public Dictionary<string, OptionData> dict_Symbol1ToShowData = new Dictionary<string, OptionData>();
        public ObservableCollection<OptionData> optionTempDatas = new ObservableCollection<OptionData>();
        /// <summary>
        /// Working object for each first-leg symbol, written by QuoteAPI_OnQuoteData; the grid row
        /// changes only when UpdataShowData copies it over.
        /// </summary>
        public Dictionary<string, OptionData> dict_Symbol1ToData = new Dictionary<string, OptionData>();
        /// <summary>
        /// Second-leg symbol to its first-leg symbol, so a quote for either leg finds the pair's
        /// data.
        /// </summary>
        public Dictionary<string, string> dict_Symbol2ToSymbol1 = new Dictionary<string, string>();
        /// <summary>
        /// Visibility notices, "Visible" or "InVisible", waiting for doStatus, which acts only on
        /// the last one.
        /// </summary>
        private ConcurrentQueue<string> WidgetVisibleStatusQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// True once Loaded has finished; doStatus defers while it is false.
        /// </summary>
        private bool m_bIsLoadedOver = false;
        /// <summary>
        /// Whether subscriptions are currently active. It starts true, so a first Invisible
        /// unsubscribes and a first Visible does nothing.
        /// </summary>
        private bool m_bVisibleStatus = true;
        /// <summary>
        /// Created on the first queued visibility notice and handed this control; later notices
        /// resume it.
        /// </summary>
        private Widget_VisibleStatus widget_VisibleStatus;
        /// <summary>
        /// Created on the first quote with UpdateOptionSpread as its work and resumed on each later
        /// quote; Dispose releases it.
        /// </summary>
        private Worker_UpdateQuote worker;
        /// <summary>
        /// Group list last loaded into BaseGroup. It lets a classification update that yields the
        /// same names in the same order skip rebuilding the tree.
        /// </summary>
        private List<string> m_listGroup = new List<string>();

        public TWOptionSpreadControl()
        {
            InitializeComponent();

            // The control listens for these six dock messages until Unloaded finds it removed from
            // its parent.
            Func.RegisterMessage(this, "DockTrader_SetLayoutName");
            Func.RegisterMessage(this, "DockTrader_Visible");
            Func.RegisterMessage(this, "DockTrader_Invisible");
            Func.RegisterMessage(this, "DockTrader_PopupLayoutBegin");
            Func.RegisterMessage(this, "DockTrader_PopupLayoutEnd");
            Func.RegisterMessage(this, "DockTrader_LayoutChanging");

            // Font scaling runs unless the global EnableFontSize setting is something other than
            // "1". FontSize "1", "2" and "3" pick the small, medium and large common properties,
            // which default to 11, 13 and 15.
            if (Func.GetAppGlobalPermanentData("EnableFontSize", "1", false).ToString() == "1")
            {
                string sFontSize = Func.GetAppGlobalPermanentData("FontSize", "2", false).ToString();
                double nFontSize = 13;

                // TryParse writes 0 when the property text isn't a number, so the starting 13
                // survives only when sFontSize is none of "1" to "3".
                if (sFontSize == "1")
                {
                    double.TryParse(
                        Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(),
                        out nFontSize);
                }
                else if (sFontSize == "2")
                {
                    double.TryParse(
                        Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(),
                        out nFontSize);
                }
                else if (sFontSize == "3")
                {
                    double.TryParse(
                        Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(),
                        out nFontSize);
                }

                // The chosen size is set on the control, on the grid and on each of the seventeen
                // text blocks one by one.
                this.FontSize = nFontSize;
                dataGridOptionSpread.FontSize = nFontSize;

                TextBlock01.FontSize = nFontSize;
                TextBlock02.FontSize = nFontSize;
                TextBlock03.FontSize = nFontSize;
                TextBlock04.FontSize = nFontSize;
                TextBlock05.FontSize = nFontSize;
                TextBlock06.FontSize = nFontSize;
                TextBlock07.FontSize = nFontSize;
                TextBlock08.FontSize = nFontSize;
                TextBlock09.FontSize = nFontSize;
                TextBlock10.FontSize = nFontSize;
                TextBlock11.FontSize = nFontSize;
                TextBlock12.FontSize = nFontSize;
                TextBlock13.FontSize = nFontSize;
                TextBlock14.FontSize = nFontSize;
                TextBlock15.FontSize = nFontSize;
                TextBlock16.FontSize = nFontSize;
                TextBlock17.FontSize = nFontSize;
            }

            // Two scroll paths are tied together: the viewer moves the separate scrollbar, and the
            // scrollbar scrolls grid rows into view.
            DGScrollBar.ValueChanged += DGScrollBar_ValueChanged;
            MainScrollViewer.ScrollChanged += MainScrollViewer_ScrollChanged;

            OSelectorCtrl.SetMainControl(this);

            // Rows added to or removed from optionShowDatas appear in or leave the grid directly.
            dataGridOptionSpread.ItemsSource = optionShowDatas;

            // The quote client is created and connected on a separate thread, so construction
            // doesn't wait on Connect. Until that thread finishes, QuoteAPI stays null and
            // DoSubSymbol returns early.
            new System.Threading.Thread(InitQuoteAPI).Start();
        }

        private void MainScrollViewer_ScrollChanged(
            object sender, ScrollChangedEventArgs e)
        {
            // Only vertical changes sync the scrollbar. Its Maximum takes the ScrollableHeight of
            // whichever ScrollViewer raised the routed event, and setting Value in turn raises
            // DGScrollBar_ValueChanged.
            if (!e.VerticalChange.Equals(0))
            {
                DGScrollBar.Maximum = ((ScrollViewer)e.OriginalSource).ScrollableHeight;
                DGScrollBar.Value = e.VerticalOffset;
            }
        }

        public void SetDGScrollBar()
        {
            // Queued at Background priority, so it runs after pending layout and binding work. It
            // centres the grid on its middle row (41 rows bring index 20 into view), then sizes
            // the scrollbar from the viewer's ScrollableHeight. The thumb is a quarter of Maximum
            // after an int cast, so Maximum 42.5 gives 10.
            Dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new System.Threading.ThreadStart(delegate
                {
                    try
                    {
                        if (optionShowDatas.Count > 0)
                        {
                            dataGridOptionSpread.ScrollIntoView(optionShowDatas[optionShowDatas.Count / 2]);
                        }

                        DGScrollBar.Maximum = MainScrollViewer.ScrollableHeight;
                        DGScrollBar.ViewportSize = (int)DGScrollBar.Maximum / 4;
                    }
                    catch (Exception err)
                    {
                        Func.SystemLogger(
                            Define.LogStatus.ERROR,
                            this,
                            new string[] { err.Message + Environment.NewLine + err.StackTrace });
                    }
                }));
        }

        /// <summary>
        /// Turns scrollbar movement into ScrollIntoView calls. count is the row count minus
        /// Maximum; it serves both as LargeChange and as the distance to the last row that a
        /// downward move should reveal.
        /// </summary>
        private void DGScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.NewValue.Equals(e.OldValue))
                return;

            // Example: 100 rows with Maximum 40 give count 60. A negative result, such as 30 rows
            // with Maximum 40, is replaced by 1.
            int count = dataGridOptionSpread.Items.Count - (int)DGScrollBar.Maximum;
            if (count < 0)
            {
                count = 1;
            }

            try
            {
                DGScrollBar.LargeChange = count;
                DGScrollBar.ViewportSize = (int)DGScrollBar.Maximum / 4;
                // The new value must be a valid row index; for example, value 70 with 60 rows
                // scrolls nothing.
                if (optionShowDatas.Count > (int)e.NewValue)
                {
                    if (e.NewValue > e.OldValue)
                    {
                        // Moving down reveals the row count − 1 past the new value, so count 60 at
                        // value 5 brings row 64 into view; moving up reveals row 5 itself. An
                        // index past the last row throws, and the catch below logs it.
                        dataGridOptionSpread.ScrollIntoView(optionShowDatas[(int)e.NewValue + count - 1]);
                    }
                    else
                        dataGridOptionSpread.ScrollIntoView(optionShowDatas[(int)e.NewValue]);
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(
                    Define.LogStatus.ERROR,
                    this,
                    new string[] { "(" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() + ") " + err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        private void TWOptionSpreadControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(
                    Define.LogStatus.DEBUG,
                    this,
                    new string[] { "[" + this.GetHashCode().ToString() + "]" + "[TWOptionSpreadControl_Loaded]" });

                // Every Loaded, including re-hosting after a dock move, resets the layout-change
                // flags.
                isLoaded2 = true;
                if (!bFirstLoaded)
                {
                    bFirstLoaded = true;
                }
                m_nDockLayoutChanging = 0;
                IsDockLayoutChanging = false;

                // The layout name is looked up only while unknown. The path goes from Parent (a
                // Grid) to that grid's Parent control, whose Tag is a Grid whose own Tag holds the
                // name; any hop may be missing.
                if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                {
                    var overlayerGrid = this.Parent as Grid;
                    if (overlayerGrid != null)
                    {
                        var tabItem = overlayerGrid.Parent as Control;
                        if (tabItem != null)
                        {
                            var grid = tabItem.Tag as Grid;
                            if (grid != null)
                            {
                                var sLayoutName = grid.Tag as string;
                                if (sLayoutName != null)
                                {
                                    m_sMyLayoutName = sLayoutName;
                                }
                            }
                        }
                    }

                    // If the tree walk finds nothing, a DockTrader_GetLayoutName request goes out.
                    // The DockTrader_SetLayoutName case accepts a reply only when it carries this
                    // control's hash code.
                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        Func.SendMessage(
                            this,
                            Define.MessageType.Interface_Function_Call,
                            null,
                            "DockTrader_GetLayoutName");
                    }
                }
                // Set last, so doStatus acts only after loading, including the name lookup, has
                // run. An exception above leaves it false, and doStatus keeps deferring.
                m_bIsLoadedOver = true;

            }
            catch (Exception err)
            {
                Func.SystemLogger(
                    Define.LogStatus.ERROR,
                    this,
                    new string[] { "(" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() + ") " + err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        private void TWOptionSpreadControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Func.SystemLogger(
                Define.LogStatus.DEBUG,
                this,
                new string[] { "[" + this.GetHashCode().ToString() + "]" + "[TWOptionSpreadControl_Unloaded]" });

            // These flags reset on every Unloaded. m_bVisibleStatus returns to true, so after a
            // reload a Visible notice won't resubscribe, but an Invisible will unsubscribe.
            isLoaded2 = false;
            m_bIsLoadedOver = false;
            m_bVisibleStatus = true;

            // Records that this unload happened while a dock layout change was in progress.
            if (IsDockLayoutChanging)
            {
                m_nDockLayoutChanging = 1;
            }
            // A null Parent means the control was taken out rather than moved. Only then does it
            // drop pending quote symbols, stop listening to dock messages and release the quote
            // resources.
            if (Parent == null)
            {
                string temp;
                // Pending symbols are drained so UpdateOptionSpread has nothing left to apply to
                // rows that are about to be cleared.
                while (queue.Count > 0)
                {
                    queue.TryDequeue(out temp);
                }

                Func.UnRegisterMessage(this, "DockTrader_Visible");
                Func.UnRegisterMessage(this, "DockTrader_Invisible");
                Func.UnRegisterMessage(this, "DockTrader_SetLayoutName");
                Func.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
                Func.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
                Func.UnRegisterMessage(this, "DockTrader_LayoutChanging");

                // Teardown runs at ContextIdle on the UI thread, after current work. The client is
                // released on its own thread, and the maps and both collections are emptied, which
                // clears the grid.
                Dispatcher.BeginInvoke(
                    DispatcherPriority.ContextIdle,
                    new System.Threading.ThreadStart(delegate
                    {
                        try
                        {
                            new System.Threading.Thread(ReleaseQuoteAPI).Start();

                            dict_Symbol1ToShowData.Clear();
                            dict_Symbol1ToData.Clear();

                            optionShowDatas.Clear();
                            optionTempDatas.Clear();
                        }
                        catch (Exception err)
                        {
                            Func.SystemLogger(
                                Define.LogStatus.ERROR,
                                this,
                                new string[] { err.Message + Environment.NewLine + err.StackTrace });
                        }
                    }));
            }
        }

        /// <summary>
        /// Dispatches dock messages by their group name. MsgData carries a layout name, or
        /// "name,hash" for SetLayoutName. Any exception, including a null Group, is logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                switch (Group.ToString())
                {
                    case "DockTrader_SetLayoutName":
                        {
                            // A name is taken only while none is known and the control is
                            // attached. For example, "LayoutA,12345" is accepted when
                            // GetHashCode() returns 12345; fields after the second are ignored.
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName) &&
                           Parent != null && MsgData != null && MsgData is string)
                            {
                                var strs = (MsgData as string).Split(',');
                                if (strs.Length > 1 && strs[1] == GetHashCode().ToString())
                                {
                                    m_sMyLayoutName = strs[0];
                                }
                            }
                        }
                        break;

                    case "DockTrader_Visible":
                        {
                            // Same tree lookup as in Loaded, repeated because the name may still
                            // be unknown when the first visibility message arrives. The
                            // null-conditional hops tolerate a missing tab or grid.
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                var overlayerGrid = this.Parent as Grid;
                                if (overlayerGrid != null)
                                {
                                    var tabItem = overlayerGrid.Parent as Control;
                                    var grid = tabItem?.Tag as Grid;
                                    var sLayoutName = grid?.Tag as string;
                                    if (sLayoutName != null)
                                    {
                                        m_sMyLayoutName = sLayoutName;
                                    }
                                }

                                if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                                {
                                    Func.SendMessage(
                                        this,
                                        Define.MessageType.Interface_Function_Call,
                                        null,
                                        "DockTrader_GetLayoutName");
                                }
                            }

                            if (MsgData == null || !(MsgData is string))
                                break;

                            var sLayoutName2 = MsgData as string;

                            // The visible set is kept up to date on every message, loaded or not,
                            // so doStatus can later tell whether the layout is still shown. A name
                            // already in the set marks a repeated Visible, which queues nothing.
                            bool bToVisible = true;
                            if (!string.IsNullOrWhiteSpace(sLayoutName2))
                            {
                                if (dictVisibleLayout.ContainsKey(sLayoutName2))
                                {
                                    bToVisible = false;
                                }
                                else
                                {
                                    dictVisibleLayout[sLayoutName2] = sLayoutName2;
                                }
                            }

                            // Only a loaded, attached control whose own layout is named goes on to
                            // queue a notice.
                            if (!isLoaded2 || Parent == null)
                                break;

                            if (sLayoutName2 != m_sMyLayoutName)
                                break;
                            if (!bToVisible)
                                break;

                            // Notices are queued rather than applied, so a quick burst of Visible
                            // and Invisible collapses into its final state when doStatus runs.
                            WidgetVisibleStatusQueue.Enqueue("Visible");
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
                        break;

                    case "DockTrader_Invisible":
                        {
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                var overlayerGrid = this.Parent as Grid;
                                if (overlayerGrid != null)
                                {
                                    var tabItem = overlayerGrid.Parent as Control;
                                    var grid = tabItem?.Tag as Grid;
                                    var sLayoutName = grid?.Tag as string;
                                    if (sLayoutName != null)
                                    {
                                        m_sMyLayoutName = sLayoutName;
                                    }
                                }

                                if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                                {
                                    Func.SendMessage(
                                        this,
                                        Define.MessageType.Interface_Function_Call,
                                        null,
                                        "DockTrader_GetLayoutName");
                                }
                            }

                            if (MsgData == null || !(MsgData is string))
                                break;

                            var sLayoutName2 = MsgData as string;
                            // Invisible removes the name whether or not it was there. There is no
                            // repeat check, so every matching Invisible queues a notice.
                            if (!string.IsNullOrWhiteSpace(sLayoutName2))
                            {
                                dictVisibleLayout.Remove(sLayoutName2);
                            }

                            if (!isLoaded2 || Parent == null)
                                break;

                            if (sLayoutName2 != m_sMyLayoutName)
                                break;

                            WidgetVisibleStatusQueue.Enqueue("InVisible");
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
                        break;

                    // The popup flag changes only when the named layout is this control's; an
                    // empty name is ignored.
                    case "DockTrader_PopupLayoutBegin":
                        if (MsgData == null || !(MsgData is string))
                            break;

                        var sLayoutName3 = MsgData as string;
                        if (!string.IsNullOrWhiteSpace(sLayoutName3))
                        {
                            if (sLayoutName3 == m_sMyLayoutName)
                            {
                                IsPopup = true;
                            }
                        }

                        break;

                    case "DockTrader_PopupLayoutEnd":
                        if (MsgData == null || !(MsgData is string))
                            break;

                        var sLayoutName4 = MsgData as string;
                        if (!string.IsNullOrWhiteSpace(sLayoutName4))
                        {
                            if (sLayoutName4 == m_sMyLayoutName)
                            {
                                IsPopup = false;
                            }
                        }

                        break;

                    // Marks a layout change and re-reads the name from the tree, overwriting any
                    // earlier name when one is found. It also always requests the name by message.
                    case "DockTrader_LayoutChanging":
                        {
                            IsDockLayoutChanging = true;

                            var overlayerGrid = this.Parent as Grid;
                            if (overlayerGrid != null)
                            {
                                var tabItem = overlayerGrid.Parent as Control;
                                var grid = tabItem?.Tag as Grid;
                                var sLayoutName5 = grid?.Tag as string;
                                if (sLayoutName5 != null)
                                {
                                    m_sMyLayoutName = sLayoutName5;
                                }
                            }

                            Func.SendMessage(
                                this,
                                Define.MessageType.Interface_Function_Call,
                                null,
                                "DockTrader_GetLayoutName");
                        }
                        break;
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(
                    Define.LogStatus.ERROR,
                    this,
                    new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Applies the last queued visibility notice. If loading hasn't finished, it resumes the
        /// status widget and returns, leaving the queue intact for the next pass.
        /// </summary>
        public void doStatus(object state)
        {
            try
            {
                if (!m_bIsLoadedOver)
                {
                    widget_VisibleStatus.Resume();
                    return;
                }

                string strStatus = null;
                Func.SystemLogger(
                    Define.LogStatus.DEBUG,
                    this,
                    new string[] { "[" + this.GetHashCode().ToString() + "]" + string.Format("[doStatus] WidgetVisibleStatusQueue：{0}", WidgetVisibleStatusQueue.Count) });
                if (WidgetVisibleStatusQueue.Count > 0)
                {
                    string tempStatus;
                    // All queued notices are drained and only the last survives: Visible,
                    // InVisible, Visible leaves "Visible".
                    while (WidgetVisibleStatusQueue.TryDequeue(out tempStatus))
                    {
                        strStatus = tempStatus;
                    }
                    // After a one-second wait the visible set is checked again. A Visible is
                    // applied only if the layout is still in dictVisibleLayout, and an InVisible
                    // only if it is not.
                    System.Threading.Thread.Sleep(1000);

                    Guard.NotNull(strStatus, "strStatus");

                    // Acts only on a change of state: Visible while unsubscribed, InVisible while
                    // subscribed.
                    if (!m_bVisibleStatus && strStatus.Equals("Visible"))
                    {
                        if (dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                        {
                            Widget_Visible();
                        }
                    }
                    else if (m_bVisibleStatus && strStatus.Equals("InVisible"))
                    {
                        if (!dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                        {
                            Widget_InVisible();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(
                    Define.LogStatus.ERROR,
                    this,
                    new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Runs on the init thread: creates the quote client, wires its connection, quote and
        /// classification notices, and connects.
        /// </summary>
        private void InitQuoteAPI()
        {
            try
            {
                GarviRex.LormeLinAPIEx api = new GarviRex.LormeLinAPIEx();
                // Handlers are attached before the client is published and connected, so notices
                // raised during Connect reach them.
                api.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
                api.OnQuoteData += QuoteAPI_OnQuoteData;
                api.OnCommandMsg += QuoteAPI_OnCommandMsg;
                // QuoteAPI is assigned before Connect, so a reconnect triggered from a command
                // notice already finds a client.
                QuoteAPI = api;
                Quote.Connect(QuoteAPI, 0);
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Unwires the quote client and logs it out once the widget is removed.
        /// </summary>
        private void ReleaseQuoteAPI()
        {
            try
            {
                // The field is cleared before unwiring, so the reconnect, subscribe and
                // unsubscribe paths that test QuoteAPI stop using the client at once.
                GarviRex.LormeLinAPIEx api = QuoteAPI;
                QuoteAPI = null;
                if (api == null)
                    return;
                // Only the classification handler is removed here; the command and quote handlers
                // are handed to Quote.UnInit.
                api.OnSymbolClassificationsUpdate -= QuoteAPI_OnSymbolClassificationsUpdate;
                Quote.UnInit(api, QuoteAPI_OnCommandMsg, QuoteAPI_OnQuoteData);
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// The layout shows again: the selector's pairs are subscribed again.
        /// </summary>
        private void DoWidgetVisible()
        {
            // Walks a copy of the selector's subscribed list, so that list may change while the
            // loop runs. Each DoSubSymbol starts its own thread.
            foreach (string symbol in new List<string>(OSelectorCtrl.list_SubSymbol))
            {
                DoSubSymbol(symbol);
            }
        }

        /// <summary>
        /// The layout is hidden: the selector's pairs are unsubscribed, and kept for DoWidgetVisible.
        /// </summary>
        private void DoWidgetInVisible()
        {
            // Also walks a copy, for the same reason as DoWidgetVisible.
            foreach (string symbol in new List<string>(OSelectorCtrl.list_SubSymbol))
            {
                DoUnSubSymbol(symbol);
            }
        }

        public void Widget_Visible()
        {
            try
            {
                // The flag changes before the work starts, so a later doStatus pass sees the new
                // state even while subscriptions are still going out.
                m_bVisibleStatus = true;
                Func.SystemLogger(
                       Define.LogStatus.DEBUG,
                       this,
                       new string[] { "[" + this.GetHashCode().ToString() + "]" + "[DockTrader_Visible]" });

                // Subscribing runs off the calling thread, which is free to return at once.
                new System.Threading.Thread(DoWidgetVisible).Start();
            }
            catch (Exception err)
            {
                Func.SystemLogger(
                    Define.LogStatus.ERROR,
                    this,
                    new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        public void Widget_InVisible()
        {
            try
            {
                // Cleared before the unsubscribe thread starts, mirroring Widget_Visible.
                m_bVisibleStatus = false;
                Func.SystemLogger(
                       Define.LogStatus.DEBUG,
                       this,
                       new string[] { "[" + this.GetHashCode().ToString() + "]" + "[DockTrader_InVisible]" });
                new System.Threading.Thread(DoWidgetInVisible).Start();
            }
            catch (Exception err)
            {
                Func.SystemLogger(
                    Define.LogStatus.ERROR,
                    this,
                    new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // MsgType 2 with MsgCode 0 triggers a reconnect on a new thread. Every message,
            // handled here or not, is then forwarded to the selector.
            if (MsgType == 2)
            {
                switch (MsgCode)
                {
                    case 0:
                        if (QuoteAPI != null)
                        {
                            new System.Threading.Thread(
                                new System.Threading.ThreadStart(delegate
                                {
                                    try
                                    {
                                        // QuoteAPI is tested again inside the thread, because
                                        // ReleaseQuoteAPI may have cleared it in between.
                                        if (QuoteAPI != null)
                                        {
                                            Quote.Connect(QuoteAPI, 0);
                                        }
                                    }
                                    catch (Exception err)
                                    {
                                        Func.SystemLogger(
                                            Define.LogStatus.ERROR,
                                            this,
                                            new string[] { err.Message + Environment.NewLine + err.StackTrace });
                                    }
                                }
                                )).Start();
                        }
                        break;
                    default:
                        break;
                }
            }

            OSelectorCtrl.QuoteAPI_OnCommandMsg(MsgType, MsgCode, MsgString);
        }

        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            Func.SystemLogger(
                Define.LogStatus.DEBUG,
                this,
                new string[] { "[QuoteAPI_OnSymbolClassificationsUpdate]" });

            // Rebuilds the group maps by walking the classification tree level by level with
            // GetSymbolClassifications. Each call returns entries separated by '|', and each entry
            // is "code,name". The maps are cleared, and list_Group becomes a new list so
            // m_listGroup keeps the previous names for comparison.
            dict_GroupToSymbol.Clear();
            dict_SymbolToGroup.Clear();
            list_Group = new List<string>();

            // Top-level entries are kept only when their code equals the TWOptionSpread.OuoteTag0
            // resource. That entry's display name is replaced by the TWOptionSpread.OuoteContent0
            // resource.
            string[] strs = QuoteAPI.GetSymbolClassifications("", "", "", "", "").Split('|');
            foreach (string s in strs)
            {
                string[] field = s.Split(',');
                if (field[0] == ((object)Func.GetResource("TWOptionSpread.OuoteTag0", null)).ToString())
                {
                    field[1] = ((object)Func.GetResource("TWOptionSpread.OuoteContent0", null)).ToString();

                    string strTarget = QuoteAPI.GetSymbolClassifications(field[0], "", "", "", "");

                    Func.SystemLogger(
                        Define.LogStatus.DEBUG,
                        this,
                        new string[] { "[QuoteAPI_OnSymbolClassificationsUpdate] " + field[0] + " ret=" + strTarget });

                    string[] strTarget1 = strTarget.Split('|');
                    foreach (string s1 in strTarget1)
                    {
                        string[] field1 = s1.Split(',');
                        // Each deeper call passes the codes chosen so far; the empty arguments
                        // leave the remaining levels unselected.
                        string strTarget2 = QuoteAPI.GetSymbolClassifications(field[0], field1[0], "", "", "");

                        Func.SystemLogger(
                            Define.LogStatus.DEBUG,
                            this,
                            new string[] { "[QuoteAPI_OnSymbolClassificationsUpdate] " + field[0] + "," + field1[0] + " ret=" + strTarget2 });

                        string[] strTarget3 = strTarget2.Split('|');
                        foreach (string s2 in strTarget3)
                        {
                            string[] field2 = s2.Split(',');
                            // Entries coded "HOT" are skipped at the third level.
                            if (field2[0] == "HOT")
                                continue;

                            string strTarget4 = QuoteAPI.GetSymbolClassifications(field[0], field1[0], field2[0], "", "");

                            Func.SystemLogger(
                                Define.LogStatus.DEBUG,
                                this,
                                new string[] { "[QuoteAPI_OnSymbolClassificationsUpdate] " + field[0] + "," + field1[0] + "," + field2[0] + " ret=" + strTarget4 });

                            string[] strTarget5 = strTarget4.Split('|');
                            foreach (string s3 in strTarget5)
                            {
                                string[] field3 = s3.Split(',');

                                // A fourth-level code starting "TC.F." is a leaf. Its group name
                                // is the first three levels' display names joined by dots, so
                                // names X, Y and Z give "X.Y.Z".
                                if (field3[0].StartsWith("TC.F."))
                                {
                                    string gname = field[1] + "." + field1[1] + "." + field2[1];
                                    List<string> tlist = null;
                                    // list_Group gets one name per symbol, so a group with three
                                    // symbols adds its name three times; AddGroupList merges the
                                    // repeats.
                                    list_Group.Add(gname);
                                    if (!dict_GroupToSymbol.TryGetValue(gname, out tlist))
                                    {
                                        tlist = new List<string>();
                                    }
                                    dict_GroupToSymbol[gname] = tlist;
                                    // dict_SymbolToGroup overwrites, so a symbol found under two
                                    // groups maps to the later one.
                                    dict_SymbolToGroup[field3[0]] = gname;
                                    tlist.Add(field3[0]);
                                    continue;
                                }

                                // Codes starting "TC.F2." are neither grouped nor opened.
                                if (field3[0].StartsWith("TC.F2."))
                                    continue;

                                // Other fourth-level codes are opened one level further.
                                string strTarget6 = QuoteAPI.GetSymbolClassifications(field[0], field1[0], field2[0], field3[0], "");

                                string[] strTarget7 = strTarget6.Split('|');
                                foreach (string s4 in strTarget7)
                                {
                                    string[] field4 = s4.Split(',');

                                    //期貨代碼
                                    if (field4[0].StartsWith("TC.F."))
                                    {
                                        // From here on, group names append raw codes instead of
                                        // display names. Any dots inside a code become extra tree
                                        // levels when AddGroupList splits the name.
                                        string gname = field[1] + "." + field1[1] + "." + field2[1] + "." + field3[0];
                                        List<string> tlist = null;
                                        list_Group.Add(gname);
                                        if (!dict_GroupToSymbol.TryGetValue(gname, out tlist))
                                        {
                                            tlist = new List<string>();
                                        }
                                        dict_GroupToSymbol[gname] = tlist;
                                        dict_SymbolToGroup[field4[0]] = gname;
                                        tlist.Add(field4[0]);
                                        continue;
                                    }

                                    if (field4[0].StartsWith("TC.F2."))
                                        continue;

                                    // Fifth-level codes that are neither "TC.F." nor "TC.F2." are
                                    // opened again.
                                    string strTarget8 = QuoteAPI.GetSymbolClassifications(field[0], field1[0], field2[0], field3[0], field4[0]);

                                    string[] strTarget9 = strTarget8.Split('|');
                                    foreach (string s5 in strTarget9)
                                    {
                                        string[] field5 = s5.Split(',');

                                        //選擇權
                                        if (field5[0].StartsWith("TC.O."))
                                        {
                                            // A sixth-level "TC.O." entry is grouped under the
                                            // path that ends with the fourth- and fifth-level
                                            // codes.
                                            string gname = field[1] + "." + field1[1] + "." + field2[1] + "." + field3[0] + "." + field4[0];
                                            List<string> tlist = null;
                                            list_Group.Add(gname);
                                            if (!dict_GroupToSymbol.TryGetValue(gname, out tlist))
                                            {
                                                tlist = new List<string>();
                                            }
                                            dict_GroupToSymbol[gname] = tlist;
                                            dict_SymbolToGroup[field5[0]] = gname;
                                            tlist.Add(field5[0]);
                                        }
                                        else
                                        {
                                            // Other sixth-level entries are opened with the
                                            // fifth-level code and the sixth-level code joined by
                                            // a dot; for example, "A" and "B" give "A.B".
                                            string strTarget10 = QuoteAPI.GetSymbolClassifications(field[0], field1[0], field2[0], field3[0], field4[0] + "." + field5[0]);

                                            string[] strTarget11 = strTarget10.Split('|');
                                            foreach (string s6 in strTarget11)
                                            {
                                                string[] field6 = s6.Split(',');

                                                //選擇權
                                                if (field6[0].StartsWith("TC.O."))
                                                {
                                                    // A seventh-level "TC.O." entry's group name also
                                                    // appends the sixth-level code.
                                                    string gname = field[1] + "." + field1[1] + "." + field2[1] + "." + field3[0] + "." + field4[0] + "." + field5[0];
                                                    List<string> tlist = null;
                                                    list_Group.Add(gname);
                                                    if (!dict_GroupToSymbol.TryGetValue(gname, out tlist))
                                                    {
                                                        tlist = new List<string>();
                                                    }
                                                    dict_GroupToSymbol[gname] = tlist;
                                                    dict_SymbolToGroup[field6[0]] = gname;
                                                    tlist.Add(field6[0]);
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

            // The tree is rebuilt only when this pass's list differs from the previous one.
            LoadGroupList();
        }

        private void LoadGroupList()
        {
            if (BaseGroup != null)
            {
                // The tree is cleared and rebuilt only when the group names differ.
                if (!m_listGroup.SequenceEqual(list_Group))
                {
                    BaseGroup.ClearData();
                }
            }
            else
            {
                // The first call creates the root. m_listGroup is empty then, so any non-empty
                // list builds the tree.
                BaseGroup = new SymbolGroup();
            }

            if (!m_listGroup.SequenceEqual(list_Group))
            {
                // m_listGroup now refers to the same object as list_Group. The next classification
                // update gives list_Group a new list, so this one survives for comparison.
                m_listGroup = list_Group;

                // Each name is passed both as the path to walk and as the full name stored at the
                // leaf.
                foreach (string str in list_Group)
                {
                    AddGroupList(BaseGroup, str, str);
                }

                // The selector's combo boxes are reset after the tree changes.
                OSelectorCtrl.ResetCombo();
            }
            else
            {
                // When nothing changed, the freshly built list is emptied; m_listGroup still holds
                // the identical earlier list.
                list_Group.Clear();
            }
        }

        /// <summary>
        /// Recursively inserts a dotted path into the tree: the first segment picks or creates a
        /// child, and the rest recurses into it. Trace for "A.B.C": child A, then "B.C" under A,
        /// then C under B; the empty remainder then sets C's node strGroupName to "A.B.C".
        /// </summary>
        private void AddGroupList(SymbolGroup pGroup, string strGroup, string strGroupName)
        {
            if (strGroup == "")
            {
                pGroup.strGroupName = strGroupName;
                return;
            }
            string strTemp;
            string strLast = "";

            int nIndex = strGroup.IndexOf('.');
            // nIndex > 0 excludes a leading dot, so ".A" is taken as the single segment ".A" with
            // nothing left.
            if (nIndex > 0)
            {
                strTemp = strGroup.Substring(0, nIndex);
                strLast = strGroup.Substring(nIndex + 1, strGroup.Length - nIndex - 1);
            }
            else
            {
                strTemp = strGroup;
            }

            SymbolGroup pGroupNext = null;
            if (!pGroup.dict_NextLevel.TryGetValue(strTemp, out pGroupNext))
            {
                pGroupNext = new SymbolGroup();
                pGroup.dict_NextLevel[strTemp] = pGroupNext;
                pGroup.list_NextLevel.Add(strTemp);
                // When a child is created, the parent's nPointCount becomes the segment count of
                // the full name, such as 3 for "A.B.C". Finding an existing child leaves it
                // unchanged.
                pGroup.nPointCount = GetDecimalPoint(strGroupName);
            }

            AddGroupList(pGroupNext, strLast, strGroupName);

        }

        /// <summary>
        /// Counts dot-separated segments, empty ones included: "A..B" gives 3, and "" gives 1.
        /// </summary>
        private int GetDecimalPoint(string strText)
        {
            string[] strSplit = strText.Split('.');
            return strSplit.Length;
        }

        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                // Only quotes with DataType 1 and SecurityType 3 are handled, cast to
                // QuoteDataOption; other kinds are ignored.
                if (DataType == 1 && SecurityType == 3)
                {
                    GarviRex.QuoteDataOption quoteData = (GarviRex.QuoteDataOption)QuoteData;
                    decimal pointValue = Decimal.One;
                    // pointValue scales price differences into MaxProfit and MaxLoss. TryParse
                    // leaves 0 when the instrument's PointValue isn't numeric, replacing the
                    // Decimal.One start value.
                    Util.InstrumentInfo Instrument = Util.GetInstrumentInfo(quoteData.Symbol);
                    decimal.TryParse(Instrument.PointValue, out pointValue);
                    OptionData data = null;
                    // Leg-1 update: the quote's symbol is a first leg. Volume1 takes the ask
                    // volume, and MaxQty is the smaller of the two legs' volumes, so 5 and 12 give
                    // 5.
                    if (dict_Symbol1ToData.ContainsKey(quoteData.Symbol))
                    {
                        data = dict_Symbol1ToData[quoteData.Symbol];
                        data.Volume1 = quoteData.AskVolume;
                        data.MaxQty = data.Volume2 < data.Volume1 ? data.Volume2 : data.Volume1;
                        long TAPIPriceUpperLimit = quoteData.UpperLimitPrice;
                        long TAPIPriceLowerLimit = quoteData.LowerLimitPrice;
                        long TAPIBestBid = quoteData.Bid;
                        long TAPIBestAsk = quoteData.Ask;
                        // long.MinValue marks a missing price, shown as "0.0"; any other raw price
                        // is formatted by Util.ConvertToDisplay.
                        data.Bid1 = TAPIBestBid == long.MinValue ? "0.0" : Util.ConvertToDisplay(quoteData.Symbol, TAPIBestBid);

                        // The colour tests run in order: equal to the upper limit gives 3, equal
                        // to the lower limit 4, above the reference price 1, below it 2, otherwise
                        // 0. A limit of long.MinValue is skipped.
                        if (TAPIPriceUpperLimit != long.MinValue && TAPIBestBid == TAPIPriceUpperLimit)
                        {
                            data.ColorBid1 = 3;
                        }
                        else if (TAPIPriceLowerLimit != long.MinValue && TAPIBestBid == TAPIPriceLowerLimit)
                        {
                            data.ColorBid1 = 4;
                        }
                        else if (TAPIBestBid > quoteData.ReferencePrice)
                        {
                            data.ColorBid1 = 1;
                        }
                        else if (TAPIBestBid < quoteData.ReferencePrice)
                        {
                            data.ColorBid1 = 2;
                        }
                        else
                        {
                            data.ColorBid1 = 0;
                        }
                        // The ask gets the same display and colour rules as the bid.
                        data.Ask1 = TAPIBestAsk == long.MinValue ? "0.0" : Util.ConvertToDisplay(quoteData.Symbol, TAPIBestAsk);
                        if (TAPIPriceUpperLimit != long.MinValue && TAPIBestAsk == TAPIPriceUpperLimit)
                        {
                            data.ColorAsk1 = 3;
                        }
                        else if (TAPIPriceLowerLimit != long.MinValue && TAPIBestAsk == TAPIPriceLowerLimit)
                        {
                            data.ColorAsk1 = 4;
                        }
                        else if (TAPIBestAsk > quoteData.ReferencePrice)
                        {
                            data.ColorAsk1 = 1;
                        }
                        else if (TAPIBestAsk < quoteData.ReferencePrice)
                        {
                            data.ColorAsk1 = 2;
                        }
                        else
                        {
                            data.ColorAsk1 = 0;
                        }

                        // The selector's trend index picks one of two mirrored formula sets; index
                        // 0 comes first.
                        if (OSelectorCtrl.GetComboboxTrendSelectIndex() == 0)
                        {
                            decimal bid = 0;
                            decimal ask = 0;
                            decimal.TryParse(data.Bid1, out bid);
                            decimal.TryParse(data.Ask2, out ask);
                            // Index 0: AppearancePrice is Bid1 − Ask2 for symbols containing ".C."
                            // and Ask2 − Bid1 otherwise. Text that doesn't parse counts as 0, and
                            // Ask2 is whatever the last leg-2 quote left.
                            data.AppearancePrice = quoteData.Symbol.IndexOf(".C.") > 0 ? (bid - ask).ToString() : (ask - bid).ToString();

                            decimal bid2 = 0;
                            decimal ask2 = 0;
                            decimal.TryParse(data.Bid2, out bid2);
                            decimal.TryParse(data.Ask1, out ask2);
                            // EntryPrice for index 0 is Ask1 − Bid2 for ".C." and Bid2 − Ask1
                            // otherwise; Ask1 60 with Bid2 25 gives 35 for ".C.".
                            data.EntryPrice = quoteData.Symbol.IndexOf(".C.") > 0 ? (ask2 - bid2).ToString() : (bid2 - ask2).ToString();

                            decimal pointValue2;
                            // BalancePoint for index 0 is StrikePrice1 + EntryPrice for ".C." and
                            // StrikePrice2 − EntryPrice otherwise. With StrikePrice1 17000 and
                            // EntryPrice 35 it is 17035.
                            if (quoteData.Symbol.IndexOf(".C.") > 0)
                            {
                                decimal temp = 0;
                                decimal temp2 = 0;
                                decimal.TryParse(data.StrikePrice1, out temp);
                                decimal.TryParse(data.EntryPrice, out temp2);
                                temp += temp2;
                                data.BalancePoint = temp;
                            }
                            else
                            {
                                decimal temp = 0;
                                decimal temp2 = 0;
                                decimal.TryParse(data.StrikePrice2, out temp);
                                decimal.TryParse(data.EntryPrice, out temp2);

                                temp -= temp2;
                                data.BalancePoint = temp;
                            }
                            pointValue2 = 0;
                            decimal temp3 = 0;
                            decimal.TryParse(data.StrikePrice1, out temp3);
                            decimal.TryParse(data.StrikePrice2, out pointValue2);
                            // Profit, loss and odds are recomputed only for a positive
                            // BalancePoint; otherwise they keep their previous values.
                            if (data.BalancePoint > 0)
                            {
                                // Parses the same PointValue again, giving the same result as
                                // before.
                                decimal.TryParse(Instrument.PointValue, out pointValue);
                                // MaxProfit is (StrikePrice2 − BalancePoint) × pointValue, shown
                                // as "-" when the two are equal. Continuing the example with
                                // StrikePrice2 17100 and pointValue 50: (17100 − 17035) × 50 =
                                // 3250, colour 1.
                                if (pointValue2 == data.BalancePoint)
                                {
                                    data.MaxProfit = "-";
                                    data.ColorMaxProfit = 0;
                                }
                                else
                                {
                                    decimal temp4 = (pointValue2 - data.BalancePoint) * pointValue;
                                    data.ColorMaxProfit = temp4 > 0 ? 1 : 2;
                                    data.MaxProfit = (temp4).ToString("0.##");
                                }

                                // MaxLoss is (StrikePrice1 − BalancePoint) × pointValue: (17000 −
                                // 17035) × 50 = −1750, colour 2 because it is not positive.
                                if (temp3 == data.BalancePoint)
                                {
                                    data.MaxLoss = "-";
                                    data.ColorMaxLoss = 0;
                                }
                                else
                                {
                                    decimal temp5 = (temp3 - data.BalancePoint) * pointValue;
                                    data.ColorMaxLoss = temp5 > 0 ? 1 : 2;
                                    data.MaxLoss = (temp5).ToString("0.##");
                                }

                                // This equality test keeps the odds division below from dividing
                                // by zero.
                                if (pointValue2 == data.BalancePoint || temp3 == data.BalancePoint)
                                {
                                    data.Odds = "-";
                                    data.ColorOdds = 0;
                                }
                                else
                                {
                                    // Odds is −(StrikePrice2 − BalancePoint) / (StrikePrice1 −
                                    // BalancePoint). For the example, 65 / −35 × −1 ≈ 1.857, shown
                                    // as "1.86" by the "0.##" format.
                                    decimal temp6 = (pointValue2 - data.BalancePoint) / (temp3 - data.BalancePoint) * -1;
                                    data.ColorOdds = temp6 > 0 ? 1 : 2;
                                    data.Odds = temp6.ToString("0.##");
                                }
                            }
                        }
                        else
                        {
                            // Other trend index: every difference is reversed. AppearancePrice is
                            // Ask2 − Bid1 for ".C." and Bid1 − Ask2 otherwise; EntryPrice is Bid2
                            // − Ask1 for ".C." and Ask1 − Bid2 otherwise.
                            decimal bid = 0;
                            decimal ask = 0;
                            decimal.TryParse(data.Bid1, out bid);
                            decimal.TryParse(data.Ask2, out ask);
                            data.AppearancePrice = quoteData.Symbol.IndexOf(".C.") > 0 ? (ask - bid).ToString() : (bid - ask).ToString();

                            decimal bid2 = 0;
                            decimal ask2 = 0;
                            decimal.TryParse(data.Bid2, out bid2);
                            decimal.TryParse(data.Ask1, out ask2);
                            data.EntryPrice = quoteData.Symbol.IndexOf(".C.") > 0 ? (bid2 - ask2).ToString() : (ask2 - bid2).ToString();

                            decimal pointValue2;
                            // BalancePoint here is StrikePrice2 + EntryPrice for ".C." and
                            // StrikePrice1 − EntryPrice otherwise. Example without ".C.": Ask1 60
                            // and Bid2 25 give EntryPrice 35, so StrikePrice1 17100 gives 17065.
                            if (quoteData.Symbol.IndexOf(".C.") > 0)
                            {
                                decimal temp = 0;
                                decimal temp2 = 0;
                                decimal.TryParse(data.StrikePrice2, out temp);
                                decimal.TryParse(data.EntryPrice, out temp2);
                                temp += temp2;
                                data.BalancePoint = temp;
                            }
                            else
                            {
                                decimal temp = 0;
                                decimal temp2 = 0;
                                decimal.TryParse(data.StrikePrice1, out temp);
                                decimal.TryParse(data.EntryPrice, out temp2);
                                temp -= temp2;
                                data.BalancePoint = temp;
                            }

                            // The strike roles swap: pointValue2 now holds StrikePrice1, and temp3
                            // holds StrikePrice2.
                            pointValue2 = 0;
                            decimal temp3 = 0;
                            decimal.TryParse(data.StrikePrice1, out pointValue2);
                            decimal.TryParse(data.StrikePrice2, out temp3);
                            if (data.BalancePoint > 0)
                            {
                                if (temp3 == data.BalancePoint)
                                {
                                    data.MaxProfit = "-";
                                    data.ColorMaxProfit = 0;
                                }
                                else
                                {
                                    // MaxProfit is (BalancePoint − StrikePrice2) × pointValue.
                                    // With StrikePrice2 17000 and pointValue 50: (17065 − 17000) ×
                                    // 50 = 3250.
                                    decimal temp4 = (data.BalancePoint - temp3) * pointValue;
                                    data.ColorMaxProfit = temp4 > 0 ? 1 : 2;
                                    data.MaxProfit = (temp4).ToString("0.##");
                                }

                                if (pointValue2 == data.BalancePoint)
                                {
                                    data.MaxLoss = "-";
                                    data.ColorMaxLoss = 0;
                                }
                                else
                                {
                                    // MaxLoss is (BalancePoint − StrikePrice1) × pointValue:
                                    // (17065 − 17100) × 50 = −1750.
                                    decimal temp5 = (data.BalancePoint - pointValue2) * pointValue;
                                    data.ColorMaxLoss = temp5 > 0 ? 1 : 2;
                                    data.MaxLoss = (temp5).ToString("0.##");
                                }

                                if (temp3 == data.BalancePoint || pointValue2 == data.BalancePoint)
                                {
                                    data.Odds = "-";
                                    data.ColorOdds = 0;
                                }
                                else
                                {
                                    // Odds is −(BalancePoint − StrikePrice2) / (BalancePoint −
                                    // StrikePrice1): −(65 / −35) ≈ 1.86.
                                    decimal temp6 = (data.BalancePoint - temp3) / (data.BalancePoint - pointValue2) * -1;
                                    data.ColorOdds = temp6 > 0 ? 1 : 2;
                                    data.Odds = (temp6).ToString("0.##");
                                }

                            }
                        }
                    }

                    // Leg-2 update: a symbol mapped as a second leg refreshes its pair through the
                    // first leg's key. If a symbol is both a first and a second leg, both blocks
                    // run.
                    if (dict_Symbol2ToSymbol1.ContainsKey(quoteData.Symbol))
                    {
                        string Symbol1 = dict_Symbol2ToSymbol1[quoteData.Symbol];
                        if (dict_Symbol1ToData.ContainsKey(Symbol1))
                        {
                            data = dict_Symbol1ToData[Symbol1];
                            // Volume2 takes the bid volume, and MaxQty is again the smaller of the
                            // two volumes.
                            data.Volume2 = quoteData.BidVolume;
                            data.MaxQty = data.Volume2 < data.Volume1 ? data.Volume2 : data.Volume1;
                            long TAPIPriceUpperLimit = quoteData.UpperLimitPrice;
                            long TAPIPriceLowerLimit = quoteData.LowerLimitPrice;
                            long TAPIBestBid = quoteData.Bid;
                            long TAPIBestAsk = quoteData.Ask;
                            // Bid2 and Ask2 follow the same missing-price and colour rules as the
                            // first leg.
                            data.Bid2 = TAPIBestBid == long.MinValue ? "0.0" : Util.ConvertToDisplay(quoteData.Symbol, TAPIBestBid);

                            if (TAPIPriceUpperLimit != long.MinValue && TAPIBestBid == TAPIPriceUpperLimit)
                            {
                                data.ColorBid2 = 3;
                            }
                            else if (TAPIPriceLowerLimit != long.MinValue && TAPIBestBid == TAPIPriceLowerLimit)
                            {
                                data.ColorBid2 = 4;
                            }
                            else if (TAPIBestBid > quoteData.ReferencePrice)
                            {
                                data.ColorBid2 = 1;
                            }
                            else if (TAPIBestBid < quoteData.ReferencePrice)
                            {
                                data.ColorBid2 = 2;
                            }
                            else
                            {
                                data.ColorBid2 = 0;
                            }

                            data.Ask2 = TAPIBestAsk == long.MinValue ? "0.0" : Util.ConvertToDisplay(quoteData.Symbol, TAPIBestAsk);
                            if (TAPIPriceUpperLimit != long.MinValue && TAPIBestAsk == TAPIPriceUpperLimit)
                            {
                                data.ColorAsk2 = 3;
                            }
                            else if (TAPIPriceLowerLimit != long.MinValue && TAPIBestAsk == TAPIPriceLowerLimit)
                            {
                                data.ColorAsk2 = 4;
                            }
                            else if (TAPIBestAsk > quoteData.ReferencePrice)
                            {
                                data.ColorAsk2 = 1;
                            }
                            else if (TAPIBestAsk < quoteData.ReferencePrice)
                            {
                                data.ColorAsk2 = 2;
                            }
                            else
                            {
                                data.ColorAsk2 = 0;
                            }

                            // This repeats the leg-1 derivation, so a tick on either leg
                            // recomputes the pair. Here pointValue comes from the second-leg
                            // symbol's instrument info, and the ".C." test is applied to the
                            // second-leg symbol.
                            if (OSelectorCtrl.GetComboboxTrendSelectIndex() == 0)
                            {
                                decimal bid = 0;
                                decimal ask = 0;
                                decimal.TryParse(data.Bid1, out bid);
                                decimal.TryParse(data.Ask2, out ask);
                                data.AppearancePrice = quoteData.Symbol.IndexOf(".C.") > 0 ? (bid - ask).ToString() : (ask - bid).ToString();

                                decimal bid2 = 0;
                                decimal ask2 = 0;
                                decimal.TryParse(data.Bid2, out bid2);
                                decimal.TryParse(data.Ask1, out ask2);
                                data.EntryPrice = quoteData.Symbol.IndexOf(".C.") > 0 ? (ask2 - bid2).ToString() : (bid2 - ask2).ToString();

                                decimal pointValue2;
                                if (quoteData.Symbol.IndexOf(".C.") > 0)
                                {
                                    decimal temp = 0;
                                    decimal temp2 = 0;
                                    decimal.TryParse(data.StrikePrice1, out temp);
                                    decimal.TryParse(data.EntryPrice, out temp2);
                                    temp += temp2;
                                    data.BalancePoint = temp;
                                }
                                else
                                {
                                    decimal temp = 0;
                                    decimal temp2 = 0;
                                    decimal.TryParse(data.StrikePrice2, out temp);
                                    decimal.TryParse(data.EntryPrice, out temp2);
                                    temp -= temp2;
                                    data.BalancePoint = temp;
                                }

                                pointValue2 = 0;
                                decimal temp3 = 0;
                                decimal.TryParse(data.StrikePrice1, out temp3);
                                decimal.TryParse(data.StrikePrice2, out pointValue2);
                                if (data.BalancePoint > 0)
                                {
                                    if (pointValue2 == data.BalancePoint)
                                    {
                                        data.MaxProfit = "-";
                                        data.ColorMaxProfit = 0;
                                    }
                                    else
                                    {
                                        decimal temp4 = (pointValue2 - data.BalancePoint) * pointValue;
                                        data.ColorMaxProfit = temp4 > 0 ? 1 : 2;
                                        data.MaxProfit = (temp4).ToString("0.##");
                                    }

                                    if (temp3 == data.BalancePoint)
                                    {
                                        data.MaxLoss = "-";
                                        data.ColorMaxLoss = 0;
                                    }
                                    else
                                    {
                                        decimal temp5 = (temp3 - data.BalancePoint) * pointValue;
                                        data.ColorMaxLoss = temp5 > 0 ? 1 : 2;
                                        data.MaxLoss = (temp5).ToString("0.##");
                                    }

                                    if (pointValue2 == data.BalancePoint || temp3 == data.BalancePoint)
                                    {
                                        data.Odds = "-";
                                        data.ColorOdds = 0;
                                    }
                                    else
                                    {
                                        decimal temp6 = (pointValue2 - data.BalancePoint) / (temp3 - data.BalancePoint) * -1;
                                        data.ColorOdds = temp6 > 0 ? 1 : 2;
                                        data.Odds = (temp6).ToString("0.##");
                                    }
                                }
                            }
                            else
                            {
                                // The other trend index uses the same mirrored formulas as in the
                                // leg-1 block.
                                decimal bid = 0;
                                decimal ask = 0;
                                decimal.TryParse(data.Bid1, out bid);
                                decimal.TryParse(data.Ask2, out ask);
                                data.AppearancePrice = quoteData.Symbol.IndexOf(".C.") > 0 ? (ask - bid).ToString() : (bid - ask).ToString();

                                decimal bid2 = 0;
                                decimal ask2 = 0;
                                decimal.TryParse(data.Bid2, out bid2);
                                decimal.TryParse(data.Ask1, out ask2);
                                data.EntryPrice = quoteData.Symbol.IndexOf(".C.") > 0 ? (bid2 - ask2).ToString() : (ask2 - bid2).ToString();

                                decimal pointValue2;
                                if (quoteData.Symbol.IndexOf(".C.") > 0)
                                {
                                    decimal temp = 0;
                                    decimal temp2 = 0;
                                    decimal.TryParse(data.StrikePrice2, out temp);
                                    decimal.TryParse(data.EntryPrice, out temp2);
                                    temp += temp2;
                                    data.BalancePoint = temp;
                                }
                                else
                                {
                                    decimal temp = 0;
                                    decimal temp2 = 0;
                                    decimal.TryParse(data.StrikePrice1, out temp);
                                    decimal.TryParse(data.EntryPrice, out temp2);
                                    temp -= temp2;
                                    data.BalancePoint = temp;
                                }

                                decimal temp3;
                                pointValue2 = 0;
                                temp3 = 0;
                                decimal.TryParse(data.StrikePrice1, out pointValue2);
                                decimal.TryParse(data.StrikePrice2, out temp3);
                                if (data.BalancePoint > 0)
                                {
                                    if (temp3 == data.BalancePoint)
                                    {
                                        data.MaxProfit = "-";
                                        data.ColorMaxProfit = 0;
                                    }
                                    else
                                    {
                                        decimal temp4 = (data.BalancePoint - temp3) * pointValue;
                                        data.ColorMaxProfit = temp4 > 0 ? 1 : 2;
                                        data.MaxProfit = (temp4).ToString("0.##");
                                    }

                                    if (pointValue2 == data.BalancePoint)
                                    {
                                        data.MaxLoss = "-";
                                        data.ColorMaxLoss = 0;
                                    }
                                    else
                                    {
                                        decimal temp5 = (data.BalancePoint - pointValue2) * pointValue;
                                        data.ColorMaxLoss = temp5 > 0 ? 1 : 2;
                                        data.MaxLoss = (temp5).ToString("0.##");
                                    }

                                    if (temp3 == data.BalancePoint || pointValue2 == data.BalancePoint)
                                    {
                                        data.Odds = "-";
                                        data.ColorOdds = 0;
                                    }
                                    else
                                    {
                                        decimal temp6 = (data.BalancePoint - temp3) / (data.BalancePoint - pointValue2) * -1;
                                        data.ColorOdds = temp6 > 0 ? 1 : 2;
                                        data.Odds = (temp6).ToString("0.##");
                                    }
                                }
                            }
                        }
                    }
                    // Every handled option quote is queued, even for symbols that match no pair;
                    // UpdateOptionSpread skips those.
                    queue.Enqueue(quoteData.Symbol);

                    // The worker is created on the first quote and resumed on later ones, so
                    // UpdateOptionSpread runs again for new entries.
                    if (worker == null)
                    {
                        worker = new Worker_UpdateQuote(UpdateOptionSpread);
                        worker.Start();
                    }
                    else
                    {
                        worker.Resume();
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(
                    Define.LogStatus.ERROR,
                    this,
                    new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Subscribes one symbol on a new thread. Nothing happens for an empty symbol or before the
        /// quote client exists.
        /// </summary>
        public void DoSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null)
                return;
            // The character two places after the first dot must itself be a dot, meaning the
            // second segment has one character. "TC.O.X" passes ('O' then '.'), while "TC.F2.X" is
            // rejected ('F' then '2').
            if (symbol.Substring(symbol.IndexOf(".") + 1)[1] != '.')
                return;

            new System.Threading.Thread(
                new System.Threading.ThreadStart(delegate
                {
                    // QuoteAPI is read when the thread runs, not when the thread was created.
                    Quote.SubSymbol(QuoteAPI, 1, symbol);
                }
                    )).Start();
        }

        /// <summary>
        /// Mirrors DoSubSymbol, with the same guards and the same one-character second-segment
        /// rule.
        /// </summary>
        public void DoUnSubSymbol(string symbol)
        {
            if (symbol == "" || QuoteAPI == null)
                return;
            if (symbol.Substring(symbol.IndexOf(".") + 1)[1] != '.')
                return;

            new System.Threading.Thread(
                new System.Threading.ThreadStart(delegate
                {
                    Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                }
                    )).Start();
        }

        /// <summary>
        /// Drains the symbol queue and pushes each affected pair's results into its grid row. A
        /// symbol is checked both as a first leg and as a second leg, and a pair is updated only
        /// when both its working object and its row exist.
        /// </summary>
        public void UpdateOptionSpread()
        {
            try
            {
                // Loops while items remain, so symbols enqueued during the pass are handled in the
                // same call.
                while (queue.Count > 0)
                {
                    string symbol;
                    if (queue.TryDequeue(out symbol))
                    {
                        if (dict_Symbol1ToData.ContainsKey(symbol) && dict_Symbol1ToShowData.ContainsKey(symbol))
                        {
                            UpdataShowData(symbol);
                        }
                        if (dict_Symbol2ToSymbol1.ContainsKey(symbol))
                        {
                            string symbol1 = dict_Symbol2ToSymbol1[symbol];
                            if (dict_Symbol1ToData.ContainsKey(symbol1) && dict_Symbol1ToShowData.ContainsKey(symbol1))
                            {
                                UpdataShowData(symbol1);
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(
                    Define.LogStatus.ERROR,
                    this,
                    new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Copies the twenty computed fields (prices, volumes, results and colour codes) from the
        /// working object to the row object. Identity fields such as symbols, strikes and months
        /// are left untouched.
        /// </summary>
        private void UpdataShowData(string symbol)
        {
            OptionData temp = dict_Symbol1ToData[symbol];
            OptionData data = dict_Symbol1ToShowData[symbol];
            data.AppearancePrice = temp.AppearancePrice;
            data.Ask1 = temp.Ask1;
            data.Ask2 = temp.Ask2;
            data.BalancePoint = temp.BalancePoint;
            data.Bid1 = temp.Bid1;
            data.Bid2 = temp.Bid2;
            data.EntryPrice = temp.EntryPrice;
            data.MaxLoss = temp.MaxLoss;
            data.MaxProfit = temp.MaxProfit;
            data.MaxQty = temp.MaxQty;
            data.Odds = temp.Odds;
            data.Volume1 = temp.Volume1;
            data.Volume2 = temp.Volume2;
            data.ColorMaxLoss = temp.ColorMaxLoss;
            data.ColorMaxProfit = temp.ColorMaxProfit;
            data.ColorOdds = temp.ColorOdds;
            data.ColorBid1 = temp.ColorBid1;
            data.ColorAsk1 = temp.ColorAsk1;
            data.ColorBid2 = temp.ColorBid2;
            data.ColorAsk2 = temp.ColorAsk2;
        }

        /// <summary>
        /// Opens a two-leg order box priced at AppearancePrice, with side 2 for the first leg and 1
        /// for the second, then broadcasts the pair through I4_ChangeSymbol.
        /// </summary>
        private void AppearancePriceButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = sender as Button;
                if (btn != null && btn.Tag != null)
                {
                    var tag = (btn.Tag as OptionData);
                    // Both legs use one CallPut code taken from CallPut1: "C" gives "1", and
                    // anything else gives "2". Month1 serves as the month for both legs.
                    string temp = tag.CallPut1.Equals("C") ? "1" : "2";
                    MainOrderBoxControl.ShowOrderBoxOPT2(
                        102,
                        "", "", "",
                        tag.Symbol1, tag.Symbol2,
                        2, 1,
                        tag.Month1, tag.Month1,
                        tag.StrikePrice1, tag.StrikePrice2,
                        temp, temp,
                        1, tag.AppearancePrice,
                        this, m_sMyLayoutName);

                    TCoreAPI.DataObject DO = new TCoreAPI.DataObject();
                    // The broadcast goes out only when the second leg has a group in the
                    // classification maps; the order box opens either way.
                    if (dict_SymbolToGroup.ContainsKey(tag.Symbol2))
                    {
                        DO.SecurityName = dict_SymbolToGroup[tag.Symbol2];
                        // Per-leg values are joined with a newline, first leg then second.
                        DO.Symbol = tag.Symbol1 + "\n" + tag.Symbol2;
                        DO.SecurityType = "102";
                        DO.StrikePrice = tag.StrikePrice1 + "\n" + tag.StrikePrice2;
                        DO.CallPut = temp + "\n" + temp;
                        DO.Side = "2\n1";
                        DO.Month = tag.Month1 + "\n" + tag.Month1;
                        DO.Price = tag.AppearancePrice;
                        DO.StrParam = m_sMyLayoutName;
                        Logger.Debug(
                            this,
                            "[" + this.GetHashCode().ToString() + "] " + "[AppearancePriceButton_Click] I4_ChangeSymbol "
                            + "SecurityName=" + DO.SecurityName
                            + " SecurityType=" + DO.SecurityType
                            + " Symbol=" + DO.Symbol
                            + " StrikePrice=" + DO.StrikePrice
                            + " CallPut=" + DO.CallPut
                            + " Side=" + DO.Side
                            + " Month=" + DO.Month
                            + " Price=" + DO.Price
                            + " StrParam=" + DO.StrParam);
                        Func.SendMessage(this, Define.MessageType.Interface_Function_Call, DO, "I4_ChangeSymbol");
                    }

                    // Marked handled so the click goes no further up the tree.
                    e.Handled = true;
                }
            }
            catch (Exception err)
            {
                // A Tag that isn't an OptionData leaves tag null, and the resulting exception is
                // logged here.
                Func.SystemLogger(
                    Define.LogStatus.ERROR,
                    this,
                    new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Works like the appearance button, but priced at EntryPrice with side 1 for the first leg
        /// and 2 for the second.
        /// </summary>
        private void EntryPriceButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = sender as Button;
                if (btn != null && btn.Tag != null)
                {
                    var tag = (btn.Tag as OptionData);
                    string temp = tag.CallPut1.Equals("C") ? "1" : "2";
                    MainOrderBoxControl.ShowOrderBoxOPT2(
                        102,
                        "", "", "",
                        tag.Symbol1, tag.Symbol2,
                        1, 2,
                        tag.Month1, tag.Month1,
                        tag.StrikePrice1, tag.StrikePrice2,
                        temp, temp,
                        1, tag.EntryPrice,
                        this, m_sMyLayoutName);

                    TCoreAPI.DataObject DO = new TCoreAPI.DataObject();
                    if (dict_SymbolToGroup.ContainsKey(tag.Symbol2))
                    {
                        DO.SecurityName = dict_SymbolToGroup[tag.Symbol2];
                        DO.Symbol = tag.Symbol1 + "\n" + tag.Symbol2;
                        DO.SecurityType = "102";
                        DO.StrikePrice = tag.StrikePrice1 + "\n" + tag.StrikePrice2;
                        DO.CallPut = temp + "\n" + temp;
                        DO.Side = "1\n2";
                        DO.Month = tag.Month1 + "\n" + tag.Month1;
                        DO.Price = tag.EntryPrice;
                        DO.StrParam = m_sMyLayoutName;
                        Logger.Debug(
                            this,
                            "[" + this.GetHashCode().ToString() + "] " + "[EntryPriceButton_Click] I4_ChangeSymbol "
                            + "SecurityName=" + DO.SecurityName
                            + " SecurityType=" + DO.SecurityType
                            + " Symbol=" + DO.Symbol
                            + " StrikePrice=" + DO.StrikePrice
                            + " CallPut=" + DO.CallPut
                            + " Side=" + DO.Side
                            + " Month=" + DO.Month
                            + " Price=" + DO.Price
                            + " StrParam=" + DO.StrParam);
                        Func.SendMessage(this, Define.MessageType.Interface_Function_Call, DO, "I4_ChangeSymbol");
                    }

                    e.Handled = true;
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(
                    Define.LogStatus.ERROR,
                    this,
                    new string[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        #region IDisposable
        /// <summary>
        /// Only the quote worker is disposed here; the quote client is released through Unloaded.
        /// </summary>
        public void Dispose()
        {
            if (worker != null)
            {
                worker.Dispose();
            }
        }
        #endregion IDisposable
    }
}
