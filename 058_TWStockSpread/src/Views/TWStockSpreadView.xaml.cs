/*
 * Shows a quote grid of stock-futures spread contracts, grouped by an underlying that the user
 * picks in a combo box, and keeps market-data subscriptions in step with whether its layout is
 * visible. The constructor builds the view model, applies the font size and registers for six
 * layout message groups. The first Loaded restores the saved column layout, resolves the layout
 * name and subscribes the hot contracts. Visible and Invisible messages are queued for a
 * Widget_VisibleStatus worker, whose doStatus call keeps only the newest state and subscribes or
 * unsubscribes every row symbol. SetSymbolComboBox fills the per-underlying symbol lists that the
 * selection handler turns into rows. Column visibility and order round-trip through two app-common
 * properties, and mouse handlers drive the context menu, order boxes and symbol-change messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;         //要用這個才能偵測header的滑鼠事件
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using TWStockSpread.ViewModels;
using I4Framework;
using BraroVan;

namespace TWStockSpread.Views
{
    /// <summary>
    /// TWStockSpreadView.xaml 的互動邏輯
    /// </summary>
    public partial class TWStockSpreadView : UserControl
    {
        /// <summary>
        /// Classification names passed as the first argument of GetSymbolClassifications. STF is
        /// always tried first, and FUTURES is used only when the STF query returns an empty string.
        /// </summary>
        private string m_strClassifyFUTURES = "FUTURES";
        private string m_strClassifySTF = "STF";
        /// <summary>
        /// Exchange names for the classification queries: the F2 form feeds the combo-box lists in
        /// SetSymbolComboBox, and the plain form feeds the HOT status symbols in SetStatusSymbol.
        /// </summary>
        private string m_strExchangeF2 = "StockFutures(F2)";
        private string m_strExchange = "StockFutures";
        /// <summary>
        /// Set as a pair by the right-click handler, so that exactly one is true after a click on a
        /// header or a cell. CreateContextMenu reads them to choose which menu items to build.
        /// </summary>
        private bool m_bIsDataGridHeader;                       // Header事件
        private bool m_bIsDataGridCell;                         // Cell事
        /// <summary>
        /// Name of the layout hosting this control. It is resolved from the parent grid's Tag
        /// chain, the SetLayoutName reply or LayoutChanging, and every layout message payload is
        /// compared against it.
        /// </summary>
        public string m_strMyLayoutName;                        // 這個範本的名稱
        /// <summary>
        /// Becomes true only at the end of the first Loaded pass. Until then doStatus returns
        /// without draining the visibility queue.
        /// </summary>
        private bool m_bIsLoadedOver = false;                   // 是否載入建構函式完成
        /// <summary>
        /// Toggled by the popup begin and end messages, and only when their payload equals
        /// m_strMyLayoutName.
        /// </summary>
        private bool m_bIsPopup = false;                        // 是否為獨立視窗

        /// <summary>
        /// True between Loaded and Unloaded. Visible and Invisible messages queue work only while
        /// this is true.
        /// </summary>
        private bool m_bIsLoaded;                               // Widget是否已載完
        /// <summary>
        /// Acts as a set of the layout names currently reported visible, with each name as both key
        /// and value. A repeated Visible for a name already present is ignored, Invisible removes
        /// the name, and doStatus checks membership before it acts.
        /// </summary>
        private Dictionary<string, string> m_dicVisibleLayout = new Dictionary<string, string>();   // 可見的Layout&Widget
        /// <summary>
        /// The visibility state last applied to subscriptions. It starts true because rows are
        /// subscribed as they are created, and doStatus acts only when the queued state differs
        /// from it.
        /// </summary>
        private bool m_bVisibleStatus = true;                   // 這個Widget的可見狀態

        /// <summary>
        /// Used as a set: the keys are the four-part HOT symbols subscribed at load and the values
        /// are always null. The keys are unsubscribed when the control is finally unloaded.
        /// </summary>
        public Dictionary<string, string> m_dicSumbolStatus = new Dictionary<string, string>();    //已訂閱合約，僅訂閱一次避免訂閱多次
        public List<string> m_listSymbolStatus = new List<string>();
        public TWStockSpreadViewModel ViewModel;
        /// <summary>
        /// Maps a combo title to the four-part form of the last child symbol listed under it. The
        /// selection handler sends this value as the statistics message.
        /// </summary>
        public Dictionary<string, string> m_dicComboTitleSymbol = new Dictionary<string, string>();
        /// <summary>
        /// Makes the restore, layout-name and subscription work in Loaded run once, even though
        /// Loaded is raised again each time the control is re-added.
        /// </summary>
        private bool m_bIsFirstLoaded = true;
        /// <summary>
        /// Maps a combo title to the full symbols of its stock futures, as returned by the F2
        /// classification query.
        /// </summary>
        public Dictionary<string, List<string>> m_dicSubSymbol = new Dictionary<string, List<string>>();
        /// <summary>
        /// The rows currently shown, keyed by symbol. It doubles as the lock that serializes row
        /// rebuilds, and its keys drive subscribe and unsubscribe on visibility changes.
        /// </summary>
        public Dictionary<string, QuoteDataViewModel> m_dicQuoteData = new Dictionary<string, QuoteDataViewModel>();

        /// <summary>
        /// One menu instance is reused: its items are cleared and rebuilt on every right-click.
        /// </summary>
        private ContextMenu m_contextMenu = new ContextMenu();
        /// <summary>
        /// The row under the last right-click on a cell. A click on a header leaves the earlier
        /// value in place, and the copy and add-to-watchlist actions read it.
        /// </summary>
        private QuoteDataViewModel m_QuoteData;
        private ColumnSettingView SettingWindow;
        /// <summary>
        /// DisplayIndex + 1 of the right-clicked column, or -1 when there is none. It becomes
        /// FrozenColumnCount, so the clicked column and every column left of it freeze. For
        /// example, right-clicking the third displayed column (DisplayIndex 2) stores 3.
        /// </summary>
        private int m_intForzenCountIdx = -1;                   //FrozenColumnCount的Index
        /// <summary>
        /// Created lazily by the first Visible or Invisible message that matches this layout; later
        /// messages only call Resume on it.
        /// </summary>
        private Widget_VisibleStatus widget_VisibleStatus;      // Widget可見和不可見的狀態執行緒
        /// <summary>
        /// Filled by the message handler and drained by doStatus, which keeps only the newest
        /// entry.
        /// </summary>
        private ConcurrentQueue<string> WidgetVisibleStatusQueue = new ConcurrentQueue<string>();   // Widget可見和不可見的狀態資訊
        /// <summary>
        /// Together with m_intSortCount, this tracks the click cycle on one header; clicking a
        /// different header restarts the count.
        /// </summary>
        private string m_strSortHeader;                         //排序的欄位
        private int m_intSortCount;                             //排序的次數

        /// <summary>
        /// TWWatchList_utf8.ini檔案路徑(加我最愛)
        /// </summary>
        private string m_strTWWatchListINI_Path = Prop.AppUsersRootPath + @"TWWatchList_utf8.ini";

        /// <summary>
        /// DataContext and ViewModel must exist before SetSystemFontSize writes
        /// ViewModel.SystemFontSize. ViewModel.parent is also assigned before the service events
        /// are wired.
        /// </summary>
        public TWStockSpreadView()
        {
            InitializeComponent();

            // 是否一併推播漲跌幅和成交量的變色訊息
            TWStockSpreadModule.m_bIsUpdateChangeColor = Func.GetAppCommonProperty("TWStockSpread_UpdateChangeColor", "1").ToString().Equals("1");

            // 取得ViewModel
            DataContext = new TWStockSpreadViewModel();
            // Later code reaches the view model through this typed field rather than through
            // DataContext.
            ViewModel = DataContext as TWStockSpreadViewModel;
            ViewModel.parent = this;

            // 系統字體大小
            SetSystemFontSize();

            // 註冊訊息
            Func.RegisterMessage(this, "DockTrader_Visible", false);
            // The same six groups are unregistered in UserControl_Unloaded, and
            // OnFrameworkMessageEx switches on these names.
            Func.RegisterMessage(this, "DockTrader_Invisible", false);
            Func.RegisterMessage(this, "DockTrader_SetLayoutName", false);
            Func.RegisterMessage(this, "DockTrader_PopupLayoutBegin", false);
            Func.RegisterMessage(this, "DockTrader_PopupLayoutEnd", false);
            Func.RegisterMessage(this, "DockTrader_LayoutChanging", false);

            // 註冊Services Event
            ViewModel.SetServiceEvents();
        }

        /// <summary>
        /// 系統字體大小
        /// </summary>
        public void SetSystemFontSize()
        {
            try
            {
                // Per-level sizing applies only when the global EnableFontSize flag is "1";
                // otherwise the size is fixed at 13.
                if (Func.GetAppGlobalPermanentData("EnableFontSize", "0", false).ToString().Equals("1"))
                {
                    string strFontSize = Func.GetAppGlobalPermanentData("FontSize", "1", false).ToString();

                    // Key名稱 對應 Value設定
                    // 1:小 預設13號
                    // 2:中 預設15號
                    // 3:大 預設18號
                    string strVal = null;
                    // Only levels "1", "2" and "3" select a property. Any other level leaves
                    // strVal null, so SystemFontSize keeps its current value.
                    if (strFontSize.Equals("1"))
                    {
                        strVal = Func.GetAppCommonProperty("DockTrader.FontSize.Small", "13").ToString();
                    }
                    else if (strFontSize.Equals("2"))
                    {
                        strVal = Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString();
                    }
                    else if (strFontSize.Equals("3"))
                    {
                        strVal = Func.GetAppCommonProperty("DockTrader.FontSize.Large", "13").ToString();
                    }
                    if (!String.IsNullOrEmpty(strVal))
                    {
                        int intVal = 0;
                        // When parsing fails, intVal stays 0, so a non-numeric property sets
                        // SystemFontSize to 0.
                        Int32.TryParse(strVal, out intVal);
                        ViewModel.SystemFontSize = intVal;
                    }
                }
                else
                    ViewModel.SystemFontSize = 13;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 建立上面狀態列
        /// </summary>
        private void SetStatusSymbol()
        {
            try
            {
                // When the quote API is not yet available, nothing is subscribed and the status
                // symbols stay empty.
                if (ViewModel != null && ViewModel.QuoteAPI != null)
                {
                    // STF類別
                    string strSymbol = ViewModel.QuoteAPI.GetSymbolClassifications(m_strClassifySTF, m_strExchange, "HOT", "", "");
                    
                    //STF類別沒有就去找看有沒有FUTURES類別
                    if (string.IsNullOrEmpty(strSymbol))
                    {
                        // Fallback query: the FUTURES classification on the same exchange with the
                        // same HOT filter.
                        strSymbol = ViewModel.QuoteAPI.GetSymbolClassifications(m_strClassifyFUTURES, m_strExchange, "HOT", "", "");
                    }
                    if (string.IsNullOrEmpty(strSymbol))
                    {
                        WriteLog("HOT StockSymbol is null");
                    }
                    else
                    {
                        // The result is a '|'-separated list of records, and each record is
                        // comma-separated with the symbol first.
                        foreach (string strTmp in strSymbol.Split('|'))
                        {
                            string symbol = strTmp.Split(',')[0];
                            // Keeps only the first four dot-separated parts; for example,
                            // "A.B.C.D.E" becomes "A.B.C.D". A symbol with fewer than four parts
                            // throws, and the catch below logs it and ends the loop.
                            string symbolStatus = $"{symbol.Split('.')[0]}.{symbol.Split('.')[1]}.{symbol.Split('.')[2]}.{symbol.Split('.')[3]}";
                            // Only the key matters here; it is used to unsubscribe on the final
                            // unload.
                            m_dicSumbolStatus[symbolStatus] = null;

                            ViewModel.SubSymbol(symbolStatus);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Widget被Load時被觸發此事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Set on every Loaded, including re-loads after the control has been moved, so
                // that visibility messages are acted on again.
                m_bIsLoaded = true;
                if (m_bIsFirstLoaded)
                {
                    // The flag is cleared first, so the one-time block never repeats even if a
                    // later step throws.
                    m_bIsFirstLoaded = false;

                    // 還原欄位設定
                    RestoreColumnSetting();

                    // Removing before adding keeps exactly one ColumnReordered subscription.
                    DataGrid_Quote.ColumnReordered -= PositionColumnReordered;
                    DataGrid_Quote.ColumnReordered += PositionColumnReordered;

                    if (string.IsNullOrWhiteSpace(m_strMyLayoutName))
                    {
                        // The layout name is found by walking parent Grid → its parent Control →
                        // the Control's Tag (a Grid) → that Grid's Tag (a string).
                        Grid _parent_Grid = this.Parent as Grid;
                        if (_parent_Grid != null)
                        {
                            if ((_parent_Grid.Parent as Control)?.Tag is Grid _ViewConfigurationGrid5 && _ViewConfigurationGrid5.Tag is string _strLayoutName)
                            {
                                m_strMyLayoutName = _strLayoutName;
                            }
                        }
                        if (string.IsNullOrWhiteSpace(m_strMyLayoutName))
                        {
                            // When the Tag chain yields no name, this asks the host for it; the
                            // reply arrives as a SetLayoutName message handled in
                            // OnFrameworkMessageEx.
                            Func.SendMessage(this, Define.MessageType.Execute, null, "DockTrader_GetLayoutName");
                        }
                    }

                    // Set before the HOT symbols are subscribed. From this point doStatus
                    // processes queued visibility changes instead of deferring them.
                    m_bIsLoadedOver = true;
                    SetStatusSymbol();
                }

            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 接收DockTrader廣播訊息
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Calling ToString on a null Group throws, and the catch below logs it.
                switch (Group.ToString())
                {
                    // The payload is "layoutName,hashCode", for example "Layout1,12345678". It is
                    // accepted only when no name is known yet and the hash equals this control's
                    // GetHashCode, so each control takes only the reply addressed to it.
                    case "DockTrader_SetLayoutName":
                        //避免動態快速拖曳的時候，每個Widget看到的範本名稱都一樣，必須要這麼做
                        if (string.IsNullOrWhiteSpace(m_strMyLayoutName) && this.Parent != null && MsgData != null && MsgData is string)
                        {
                            string[] arryVal = (MsgData as string).Split(',');
                            if (arryVal.Length > 1 && arryVal[1] == this.GetHashCode().ToString())
                            {
                                m_strMyLayoutName = arryVal[0];
                                WriteLog("[DockTrader_SetLayoutName]");
                            }
                        }
                        break;
                    case "DockTrader_Visible":
                        // Same name resolution as in Loaded: the Tag chain first, then a request
                        // to the host if that fails.
                        if (string.IsNullOrWhiteSpace(m_strMyLayoutName))
                        {
                            if ((this.Parent as Grid) is Grid _ViewConfigurationGrid && (_ViewConfigurationGrid.Parent as Control) is Control _ViewConfigurationControl && _ViewConfigurationControl.Tag is Grid _ViewConfigurationGrid6 && _ViewConfigurationGrid6.Tag is string _strLayoutName)
                            {
                                m_strMyLayoutName = _strLayoutName;
                            }
                            if (string.IsNullOrWhiteSpace(m_strMyLayoutName))
                            {
                                Func.SendMessage(this, Define.MessageType.Execute, null, "DockTrader_GetLayoutName");
                            }
                        }

                        //偵測到DockTrader的廣播有Layout的訊息
                        if (MsgData != null && MsgData is string)
                        {
                            //使用Layout_Widget_Visible做暫存是因為有可能連續兩個相同的Widget被Visible，因此要避免之後的事件被執行，避免連續引發兩次
                            string strMsg = MsgData as string;
                            // A Visible message for a name already in m_dicVisibleLayout sets
                            // bIsRaiseEvent to false, so two identical Visible messages queue only
                            // one change.
                            bool bIsRaiseEvent = true;
                            if (!String.IsNullOrWhiteSpace(strMsg))
                            {
                                // Names for other layouts are also recorded, so the dictionary
                                // reflects every layout reported visible, not only this one.
                                if (m_dicVisibleLayout.ContainsKey(strMsg))
                                    bIsRaiseEvent = false;
                                else
                                    m_dicVisibleLayout[strMsg] = strMsg;
                            }

                            //當Widget已Load、顯示位置和Layout的名稱相同才需要往下做事
                            if (m_bIsLoaded && this.Parent != null && strMsg == m_strMyLayoutName && bIsRaiseEvent)
                            {
                                // Only the state is queued here; the subscription work happens in
                                // doStatus through the worker.
                                WidgetVisibleStatusQueue.Enqueue("Visible");
                                // The worker is created on the first matching message and resumed
                                // on later ones.
                                if (widget_VisibleStatus == null)
                                {
                                    widget_VisibleStatus = new Widget_VisibleStatus(this);
                                    widget_VisibleStatus.Start();
                                }
                                else
                                    widget_VisibleStatus.Resume();
                            }
                        }
                        break;
                    case "DockTrader_Invisible":
                        // Same name resolution as for Visible.
                        if (string.IsNullOrWhiteSpace(m_strMyLayoutName))
                        {
                            if ((this.Parent as Grid) is Grid _ViewConfigurationGrid2 && (_ViewConfigurationGrid2.Parent as Control) is Control _ViewConfigurationControl2 && _ViewConfigurationControl2.Tag is Grid _ViewConfigurationGrid7 && _ViewConfigurationGrid7.Tag is string _strLayoutName2)
                            {
                                m_strMyLayoutName = _strLayoutName2;
                            }
                            if (string.IsNullOrWhiteSpace(m_strMyLayoutName))
                            {
                                Func.SendMessage(this, Define.MessageType.Execute, null, "DockTrader_GetLayoutName");
                            }
                        }

                        if (MsgData != null && MsgData is string)
                        {
                            string strMsg = MsgData as string;
                            // The name is removed whichever layout it belongs to, so a later
                            // Visible for it is accepted again. Unlike Visible, Invisible messages
                            // are not de-duplicated.
                            if (!String.IsNullOrWhiteSpace(strMsg))
                                m_dicVisibleLayout.Remove(strMsg);
                            if (m_bIsLoaded && this.Parent != null && strMsg == m_strMyLayoutName)
                            {
                                // The queued text is "InVisible", and doStatus compares against
                                // exactly that spelling.
                                WidgetVisibleStatusQueue.Enqueue("InVisible");
                                if (widget_VisibleStatus == null)
                                {
                                    widget_VisibleStatus = new Widget_VisibleStatus(this);
                                    widget_VisibleStatus.Start();
                                }
                                else
                                    widget_VisibleStatus.Resume();
                            }
                        }
                        break;
                    case "DockTrader_PopupLayoutBegin":
                        //開啟獨立視窗
                        if (MsgData != null && MsgData is string)
                        {
                            string strLayoutName = MsgData as string;
                            // Only a popup of this control's own layout sets the flag.
                            if (!string.IsNullOrWhiteSpace(strLayoutName) && strLayoutName == m_strMyLayoutName)
                                m_bIsPopup = true;
                        }
                        break;
                    case "DockTrader_PopupLayoutEnd":
                        //關閉獨立視窗
                        if (MsgData != null && MsgData is string)
                        {
                            string strLayoutName = MsgData as string;
                            if (!string.IsNullOrWhiteSpace(strLayoutName) && strLayoutName == m_strMyLayoutName)
                                m_bIsPopup = false;
                        }
                        break;
                    case "DockTrader_LayoutChanging":
                        // Unlike the other cases, this overwrites an existing name when the Tag
                        // chain yields one, and it always asks the host for the name again.
                        if ((this.Parent as Grid) is Grid _ViewConfigurationGrid3 && (_ViewConfigurationGrid3.Parent as Control) is Control _ViewConfigurationControl3 && _ViewConfigurationControl3.Tag is Grid _ViewConfigurationGrid8 && _ViewConfigurationGrid8.Tag is string _strLayoutName3)
                        {
                            m_strMyLayoutName = _strLayoutName3;
                        }
                        Func.SendMessage(this, Define.MessageType.Execute, null, "DockTrader_GetLayoutName");
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 處理Widget可見狀態
        /// </summary>
        public void doStatus(object state)
        {
            try
            {
                // Before the first Loaded finishes, the worker is resumed and the queue is left
                // untouched, so the queued states wait for a later call.
                if (m_bIsLoadedOver == false)
                {
                    widget_VisibleStatus.Resume();
                    return;
                }

                String str = null;
                WriteLog($"WidgetVisibleStatusQueue：{WidgetVisibleStatusQueue.Count}");
                if (WidgetVisibleStatusQueue.Count > 0)
                {
                    // Drains the whole queue and keeps only the last entry. For example, Visible,
                    // InVisible, Visible leaves str as "Visible".
                    while (WidgetVisibleStatusQueue.TryDequeue(out string strTmp))
                    {
                        str = strTmp;
                    }
                    // Waits one second before checking. Messages that arrive during the pause
                    // update m_dicVisibleLayout at once, which the checks below see, while their
                    // queue entries remain for the next call.
                    Thread.Sleep(1000);
                    // Acts only on a real transition that the visible-layout set still confirms. A
                    // Visible while already visible, or a Visible whose layout has since been
                    // removed from the set, does nothing.
                    if (m_bVisibleStatus == false && str.Equals("Visible") && m_dicVisibleLayout.ContainsKey(m_strMyLayoutName))
                    {
                        Widget_Visible();
                    }
                    else if (m_bVisibleStatus && str.Equals("InVisible") && m_dicVisibleLayout.ContainsKey(m_strMyLayoutName) == false)
                    {
                        Widget_InVisible();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Widget可見
        /// </summary>
        public void Widget_Visible()
        {
            try
            {
                WriteLog(@"[DockTrader_Visible]");
                m_bVisibleStatus = true;

                // Resubscribes only the rows in the grid. The HOT symbols in m_dicSumbolStatus are
                // not touched by visibility changes.
                foreach (var symbol in m_dicQuoteData.Keys)
                {
                    ViewModel.SubSymbol(symbol);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Widget不可見
        /// </summary>
        public void Widget_InVisible()
        {
            try
            {
                WriteLog(@"[DockTrader_InVisible]");
                m_bVisibleStatus = false;

                // Unsubscribes only the row symbols. The HOT status symbols stay subscribed until
                // the final unload.
                foreach (var symbol in m_dicQuoteData.Keys)
                {
                    ViewModel.UnSubSymbol(symbol);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 還原欄位設定
        /// </summary>
        public void RestoreColumnSetting()
        {
            try
            {
                // Visible is stored as "1"/"0" flags per column, and Order as each column's
                // DisplayIndex, both in Columns order. For example, "1,0,1" and "2,0,1".
                string strVisible = Func.GetAppCommonProperty("TWStockSpread_ColumnVisible", "").ToString();
                string strOrder = Func.GetAppCommonProperty("TWStockSpread_ColumnOrder", "").ToString();

                if (strVisible != "")
                {
                    List<string> list = new List<string>(strVisible.Split(','));
                    // When the grid has more columns than saved entries, each new column is made
                    // visible if it has a header, and its own index is appended to the order. For
                    // example, 5 saved entries and 7 columns append ",5,6".
                    if (list.Count < DataGrid_Quote.Columns.Count)
                    {
                        for (int i = list.Count; i < DataGrid_Quote.Columns.Count; i++)
                        {
                            if (DataGrid_Quote.Columns[i].Header != null)
                            {
                                list.Add("1");
                            }
                            else
                            {
                                list.Add("0");
                            }
                            strOrder += "," + i.ToString();
                        }
                    }

                    foreach (DataGridColumn _Column in DataGrid_Quote.Columns)
                    {
                        // Only template and text columns take a saved flag; any other column kind
                        // keeps its XAML visibility.
                        if (!(_Column is DataGridTemplateColumn) && !(_Column is DataGridTextColumn))
                            continue;
                        int _Index = DataGrid_Quote.Columns.IndexOf(_Column);
                        if (list.Count <= _Index)
                            continue;
                        // Only the flag "0" collapses a column; any other value shows it.
                        _Column.Visibility = list[_Index] == "0" ? Visibility.Collapsed : Visibility.Visible;
                    }
                }

                if (strOrder != "")
                {
                    // The saved list maps column → DisplayIndex, and this inverts it to
                    // DisplayIndex → column. For example, "2,0,1" gives array2 = [1,2,0], so
                    // column 1 goes first, column 2 second and column 0 third.
                    string[] array = strOrder.Split(',');
                    int[] array2 = new int[array.Length];
                    for (int i = 0; i < array.Length; i++)
                    {
                        array2[int.Parse(array[i])] = i;
                    }
                    for (int j = 0; j < array2.Length; j++)
                    {
                        // DisplayIndex is assigned in ascending display order, one slot at a time.
                        DataGrid_Quote.Columns[array2[j]].DisplayIndex = j;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 欄位拖曳後
        /// </summary>
        private void PositionColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // The handler is detached while the layout is saved and reordered, and reattached
                // afterward.
                DataGrid_Quote.ColumnReordered -= PositionColumnReordered;

                SaveColumnSetting(true);
                DataGrid_Quote.ColumnReordered += PositionColumnReordered;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 當使用者調整欄位大小或欄位設定，將設定值存檔
        /// </summary>
        public void SaveColumnSetting(bool saveAnyway = false)
        {
            try
            {
                // Both lists follow Columns order and skip non-template, non-text columns, which
                // is the same filter RestoreColumnSetting applies.
                List<int> listVisible = new List<int>();
                List<int> listOrder = new List<int>();
                foreach (DataGridColumn _Column in DataGrid_Quote.Columns)
                {
                    if (!(_Column is DataGridTemplateColumn) && !(_Column is DataGridTextColumn))
                        continue;
                    listVisible.Add(_Column.Visibility == Visibility.Visible ? 1 : 0);
                    listOrder.Add(_Column.DisplayIndex);
                }
                string strVisible = String.Join(",", listVisible.ToArray());
                string strOrder = String.Join(",", listOrder.ToArray());

                bool bChanged = false;

                string Visible = Func.GetAppCommonProperty("TWStockSpread_ColumnVisible", "").ToString();
                string Order = Func.GetAppCommonProperty("TWStockSpread_ColumnOrder", "").ToString();
                // Each property is written only when its value differs from what is stored.
                if (!Visible.Equals(strVisible))
                {
                    bChanged = true;
                    Func.SetAppCommonProperty("TWStockSpread_ColumnVisible", strVisible, false);
                }
                if (!Order.Equals(strOrder))
                {
                    bChanged = true;
                    Func.SetAppCommonProperty("TWStockSpread_ColumnOrder", strOrder, false);
                }
                // The saved order is reapplied only when the caller asked for it (the drag handler
                // does) and something actually changed.
                if (bChanged && saveAnyway)
                    RestoreColumnOrder();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 設定位置
        /// </summary>
        private void RestoreColumnOrder()
        {
            try
            {
                // Uses the same column → DisplayIndex inversion as RestoreColumnSetting, with the
                // reorder handler detached while indexes are assigned.
                DataGrid_Quote.ColumnReordered -= PositionColumnReordered;
                string strOrder = Func.GetAppCommonProperty("TWStockSpread_ColumnOrder", "").ToString();
                if (strOrder != "")
                {
                    string[] array = strOrder.Split(',');
                    int[] array2 = new int[array.Length];
                    for (int i = 0; i < array.Length; i++)
                    {
                        array2[int.Parse(array[i])] = i;
                    }
                    for (int j = 0; j < array2.Length; j++)
                    {
                        DataGrid_Quote.Columns[array2[j]].DisplayIndex = j;
                    }
                }
                DataGrid_Quote.ColumnReordered += PositionColumnReordered;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Widget Unloaded時，將itemsource清除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any unload stops visibility messages from queuing work, including a temporary
                // unload while the control is still parented.
                m_bIsLoaded = false;

                // Messages, HOT subscriptions and service events are torn down only when the
                // control has no parent. An unload while it still has a parent keeps all of them.
                if (this.Parent == null)
                {
                    //註銷訊息
                    Func.UnRegisterMessage(this, "DockTrader_Visible");
                    Func.UnRegisterMessage(this, "DockTrader_Invisible");
                    Func.UnRegisterMessage(this, "DockTrader_SetLayoutName");
                    Func.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
                    Func.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
                    Func.UnRegisterMessage(this, "DockTrader_LayoutChanging");

                    // The grid is unbound on the UI thread before the subscriptions are dropped.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DataGrid_Quote.ItemsSource = null;
                    });
                    // Only the status-line HOT symbols are unsubscribed here.
                    foreach (string symbol in m_dicSumbolStatus.Keys)
                    {
                        ViewModel.UnSubSymbol(symbol);
                    }
                    // 移除Services的Event
                    ViewModel.UnSetServiceEvents();
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 下拉選單觸發
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Symbol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The lock keeps a rebuild from interleaving with another rebuild that locks the
                // same dictionary.
                lock (m_dicQuoteData)
                {
                    if (ViewModel == null || ViewModel.SymbolComboBoxItem == null)
                    {
                        return;
                    }
                    // The selected combo title is the key into m_dicSubSymbol and
                    // m_dicComboTitleSymbol.
                    string ComboBoxItem = ViewModel.SymbolComboBoxItem.ComboBoxItem;
                    if (m_dicSubSymbol.ContainsKey(ComboBoxItem))
                    {
                        // Unbinds and empties the existing rows before rebuilding. The previous
                        // rows' symbols are not unsubscribed at this point.
                        if (m_dicQuoteData.Count > 0)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                DataGrid_Quote.ItemsSource = null;
                            });
                            m_dicQuoteData.Clear();
                            ViewModel.listQuoteDataGrid.Clear();
                        }
                        // Each child symbol gets a new row view model and a subscription, in the
                        // order the classification query returned them.
                        foreach (string symbol in m_dicSubSymbol[ComboBoxItem])
                        {
                            QuoteDataViewModel quoteDataViewModel = GetChild(symbol);
                            m_dicQuoteData[symbol] = quoteDataViewModel;
                            ViewModel.listQuoteDataGrid.Add(quoteDataViewModel);
                            ViewModel.SubSymbol(symbol);
                        }
                        // Rebinding after the list is filled makes the grid pick up the whole new
                        // row set at once.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            DataGrid_Quote.ItemsSource = ViewModel.listQuoteDataGrid;
                        });
                    }
                    else
                    {
                        WriteLog($"SymbolName not in m_dicSubSymbol");
                    }
                    // Sends the four-part symbol of the last child under this title as the
                    // statistics payload.
                    if (m_dicComboTitleSymbol.ContainsKey(ComboBoxItem))
                    {
                        string StockSpread = m_dicComboTitleSymbol[ComboBoxItem];
                        WriteLog(@"[DockTrader_WidgetStatistics]" + StockSpread);
                        Func.SendMessage(this, Define.MessageType.Execute, StockSpread, "DockTrader_WidgetStatistics");
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 依據Symbol取得swiss股價差子項目
        /// </summary>
        private QuoteDataViewModel GetChild(string symbol)
        {
            try
            {
                QuoteDataViewModel quoteDataViewModel = new QuoteDataViewModel();
                quoteDataViewModel.Symbol = symbol;
                // The name comes back as "short&long(...". The display text is short + "&(" +
                // whatever follows the first '(' in the long part; for example, "AB&XYZ(CD)" gives
                // "AB&(CD)".
                string strreturn = ViewModel.QuoteAPI.GetSymbolName(symbol);
                string shortname = strreturn.Split('&')[0];
                string symbolname = strreturn.Split('&')[1];
                quoteDataViewModel.ShowSymbolName = shortname + @"&(" + symbolname.Split('(')[1];

                //TickSize訂閱 取得小數點幾位
                string[] aryStr1 = ViewModel.QuoteAPI.GetInstrumentInfo("TickSize", symbol).Split(';');
                // The number of decimals is the count of characters after '.' in the first ';'
                // segment of TickSize. For example, "0.05" gives 4 − 1 − 1 = 2, and "1" gives 0.
                if (aryStr1[0].IndexOf('.') != -1)
                    quoteDataViewModel.DigitSize = aryStr1[0].Length - aryStr1[0].IndexOf('.') - 1;
                else
                    quoteDataViewModel.DigitSize = 0;
                return quoteDataViewModel;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
            // On failure an empty view model with no Symbol is returned, and the caller still adds
            // it as a row.
            return new QuoteDataViewModel();
        }

        /// <summary>
        /// 依據價差產品類型取得相關的股票期貨
        /// </summary>
        public void SetSymbolComboBox()
        {
            try
            {
                // Locks the combo list so that concurrent calls don't interleave their
                // clear-and-fill steps.
                lock (ViewModel.listSymbolComboBox)
                {
                    //取得非近月合約
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The combo list is bound to the UI, so it is cleared and filled through
                        // the dispatcher.
                        ViewModel.listSymbolComboBox.Clear();
                    });
                    String strExchange = null;
                    string strSymbol = ViewModel.QuoteAPI.GetSymbolClassifications(m_strClassifySTF, m_strExchangeF2, "", "", "");
                    // Remembers which classification answered, so that the child query below uses
                    // the same one.
                    strExchange = m_strClassifySTF;
                    //STF類別沒有就去找看有沒有FUTURES類別
                    if (string.IsNullOrEmpty(strSymbol))
                    {
                        strSymbol = ViewModel.QuoteAPI.GetSymbolClassifications(m_strClassifyFUTURES, m_strExchangeF2, "", "", "");
                        strExchange = m_strClassifyFUTURES;
                    }
                    if (string.IsNullOrEmpty(strSymbol))
                    {
                        WriteLog("F2 StockSymbol is null");
                    }
                    else
                    {
                        foreach (string strTmp in strSymbol.Split('|'))
                        {
                            // Each record is "symbol,title"; the title becomes the combo item and
                            // the key into both symbol dictionaries.
                            string symbol = strTmp.Split(',')[0];
                            string symbolName = strTmp.Split(',')[1];
                            // The list is reset for each record, so a title that repeats keeps
                            // only the children of its last record.
                            m_dicSubSymbol[symbolName] = new List<string>();
                            //股票期貨
                            foreach (string symbol1 in ViewModel.QuoteAPI.GetSymbolClassifications(strExchange, m_strExchangeF2, symbol, "", "")
                                                                 .Split('|'))
                            {
                                // Each child record is comma-separated with the full symbol first.
                                string swissSymbol = symbol1.Split(',')[0];
                                m_dicSubSymbol[symbolName].Add(swissSymbol);
                                // Overwritten on every child, so the last child listed wins.
                                m_dicComboTitleSymbol[symbolName] = $"{swissSymbol.Split('.')[0]}.{swissSymbol.Split('.')[1]}.{swissSymbol.Split('.')[2]}.{swissSymbol.Split('.')[3]}";
                            }
                            ComboBoxViewModel ChildList = new ComboBoxViewModel() { ComboBoxItem = symbolName };
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                ViewModel.listSymbolComboBox.Add(ChildList);
                            });
                        }
                        if (ViewModel.listSymbolComboBox.Count > 0)
                        {
                            // Selects the first underlying whenever the list is not empty.
                            ViewModel.SymbolComboBoxIndex = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 轉跳TVChart走勢圖
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChartImage_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The image's Tag carries the row's view model.
                Image img = sender as Image;
                if (img.Tag != null)
                {
                    if (img.Tag is QuoteDataViewModel quoteDataViewModel)
                    {
                        string symbol = quoteDataViewModel.Symbol;

                        // Empty symbols and the "-" placeholder open no chart.
                        if (String.IsNullOrEmpty(symbol) || symbol.Equals("-"))
                            return;

                        // The payload is a comma-separated triple: the localized chart title, the
                        // chart address with the symbol appended after a space, and this layout's
                        // name.
                        Func.SendMessage(this, Define.MessageType.Execute,
                            $"{Func.GetResource("LanneLio.Component.DockWebCef.TVChart", "技術分析").ToString()},https://tvchart-host.example/ss2.tvc/ {symbol},{m_strMyLayoutName}", "DockTrader_NewComponent");
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 當資料表滑鼠右壓時，可悅取得座標位置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_Quote_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Reset first, so that a click that hits neither a header nor a cell leaves no
                // stale freeze index.
                m_intForzenCountIdx = -1;
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                // Walks up the visual tree from the clicked element until it reaches a cell or a
                // column header, or runs out of parents.
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                if (dep == null)
                {
                    return;
                }
                if (dep is DataGridColumnHeader)
                {
                    DataGridColumnHeader columnHeader = dep as DataGridColumnHeader;
                    // DisplayIndex + 1, so that freezing includes the clicked column itself.
                    m_intForzenCountIdx = columnHeader.Column.DisplayIndex + 1;
                    m_bIsDataGridHeader = true;
                    m_bIsDataGridCell = false;
                }
                else if (dep is DataGridCell)
                {
                    DataGridCell cell = dep as DataGridCell;
                    m_intForzenCountIdx = cell.Column.DisplayIndex + 1;
                    m_bIsDataGridHeader = false;
                    m_bIsDataGridCell = true;
                    // navigate further up the tree
                    while ((dep != null) && !(dep is DataGridRow))
                    {
                        dep = VisualTreeHelper.GetParent(dep);
                    }
                    DataGridRow row = dep as DataGridRow;
                    if (row != null)
                    {
                        DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
                        // rowIndex has the row index
                        int rowIndex = dataGrid.ItemContainerGenerator.IndexFromContainer(row);
                        QuoteDataViewModel _Item = DataGrid_Quote.Items[rowIndex] as QuoteDataViewModel;
                        if (_Item != null)
                        {
                            m_QuoteData = _Item;
                        }
                    }
                }
                // The menu is rebuilt on every right-click so that its items match what was hit.
                DataGrid_Quote.ContextMenu = CreateContextMenu();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 動態產生右鍵選單
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            try
            {
                // The shared menu is emptied before items are added again.
                if (m_contextMenu.Items != null)
                {
                    m_contextMenu.Items.Clear();
                }
                if (m_bIsDataGridHeader)
                {
                    //欄位凍結選單
                    MenuItem lockColumn = new MenuItem();
                    // The caption reflects the current state: "lock" when nothing is frozen,
                    // otherwise "unlock".
                    if (DataGrid_Quote.FrozenColumnCount == 0)
                    {
                        lockColumn.Header = Func.GetResource("TWStockSpread.MenuItem.LockColumn", "凍結欄位").ToString();
                    }
                    else
                    {
                        lockColumn.Header = Func.GetResource("TWStockSpread.MenuItem.UnLockColumn", "取消凍結").ToString();
                    }
                    lockColumn.Tag = "LockColumn";
                    lockColumn.FontSize = ViewModel.SystemFontSize;
                    lockColumn.Click += new RoutedEventHandler(ItemClick);
                    m_contextMenu.Items.Add(lockColumn);
                }
                else if (m_bIsDataGridCell)
                {
                    //複製合約代號
                    MenuItem copySymbolCode = new MenuItem();
                    copySymbolCode.Header = Func.GetResource("WStockQuote.MenuItem.CopySymbolCode", "複製此行合約代號").ToString();
                    copySymbolCode.Tag = "CopySymbolCode";
                    copySymbolCode.FontSize = ViewModel.SystemFontSize;
                    copySymbolCode.Click += new RoutedEventHandler(ItemClick);
                    m_contextMenu.Items.Add(copySymbolCode);

                    MenuItem copyAllSymbolCode = new MenuItem();
                    copyAllSymbolCode.Header = Func.GetResource("WStockQuote.MenuItem.CopyPageSymbolCode", "複製當前頁面合約代號").ToString();
                    copyAllSymbolCode.Tag = "CopyPageSymbolCode";
                    copyAllSymbolCode.FontSize = ViewModel.SystemFontSize;
                    copyAllSymbolCode.Click += new RoutedEventHandler(ItemClick);
                    m_contextMenu.Items.Add(copyAllSymbolCode);
                }

                //欄位設定
                MenuItem columnsetting = new MenuItem();
                columnsetting.Header = Func.GetResource("TWStockSpread.MenuItem.ColumnSetting", "欄位設定").ToString();
                columnsetting.Tag = "ColumnSetting";
                columnsetting.FontSize = ViewModel.SystemFontSize;
                columnsetting.Click += new RoutedEventHandler(ItemClick);
                m_contextMenu.Items.Add(columnsetting);
                // The separator and the watchlist submenu appear only for cell clicks, because
                // adding needs m_QuoteData.
                if (m_bIsDataGridCell)
                {
                    //選單分格線
                    Separator opensetting = new Separator();
                    opensetting.Tag = "OpenSeparator";
                    m_contextMenu.Items.Add(opensetting);

                    //加入自選
                    List<string> ListSections = TCoreAPI.Util.ReadSections(m_strTWWatchListINI_Path) == null ? new List<string>() : TCoreAPI.Util.ReadSections(m_strTWWatchListINI_Path).ToList();

                    MenuItem AddWatchList = new MenuItem();
                    AddWatchList.Header = Func.GetResource("TWStockSpread.MenuItem.AddWatchList", "加入自選").ToString();
                    AddWatchList.FontSize = ViewModel.SystemFontSize;
                    // Each INI section becomes a submenu entry. Trailing dots are trimmed for
                    // display and for the Tag, and AddWatchList puts one back.
                    for (int i = 0; i < ListSections.Count; i++)
                    {
                        MenuItem WatchList = new MenuItem();
                        // In a WPF menu header a single underscore marks an access key, so
                        // underscores are doubled to show them literally.
                        WatchList.Header = ListSections[i].TrimEnd('.').Replace("_", "__");
                        WatchList.Tag = ListSections[i].TrimEnd('.');
                        WatchList.FontSize = ViewModel.SystemFontSize;
                        WatchList.Click += new RoutedEventHandler(AddToWatchItemClick);
                        AddWatchList.Items.Add(WatchList);
                    }
                    m_contextMenu.Items.Add(AddWatchList);
                }
                return m_contextMenu;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
            // On failure null is returned, which leaves the grid with no context menu.
            return null;
        }

        /// <summary>
        /// 使用非同步加入自選
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void AddToWatchItemClick(object sender, RoutedEventArgs e)
        {
            // Runs the work later at Background priority, so it starts after the click finishes.
            // It needs both a Tag and a previously captured m_QuoteData.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
            {
                try
                {
                    MenuItem item = sender as MenuItem;
                    if (item != null && item.Tag != null)
                    {
                        if (m_QuoteData != null)
                        {
                            AddWatchList(sender, e);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            }));
        }

        /// <summary>
        /// 使用非同步開啟選單點擊後事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemClick(object sender, RoutedEventArgs e)
        {
            // Deferred at Background priority like the watchlist click, then dispatched on the
            // item's Tag.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
            {
                try
                {
                    MenuItem item = sender as MenuItem;
                    if (item != null && item.Tag != null)
                    {
                        switch (item.Tag.ToString())
                        {
                            case "LockColumn":
                                FrozonColumn(item, e);
                                break;
                            case "CopySymbolCode":
                                if (m_QuoteData != null)
                                {
                                    CopySymbolCode();
                                }
                                break;
                            case "CopyPageSymbolCode":
                                CopyPageSymbolCode();
                                break;
                            case "ColumnSetting":
                                ShowSettingWindow();
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            }));
        }

        /// <summary>
        /// 凍結欄位
        /// </summary>
        /// <param name="menuItem"></param>
        /// <param name="e"></param>
        private void FrozonColumn(MenuItem menuItem, RoutedEventArgs e)
        {
            try
            {
                // Acts as a toggle: any frozen count is cleared, otherwise columns are frozen.
                if (DataGrid_Quote.FrozenColumnCount > 0)
                {
                    DataGrid_Quote.FrozenColumnCount = 0;
                    menuItem.Header = Func.GetResource("TWStockSpread.MenuItem.LockColumn", "凍結欄位").ToString();
                }
                else
                {
                    // The index captured on right-click is used first, and the original source of
                    // the event is a fallback.
                    int frozonColumnIdx = m_intForzenCountIdx;
                    if (frozonColumnIdx < 0)
                    {
                        object originalSource = e.OriginalSource;
                        FrameworkElement fe = originalSource as FrameworkElement;
                        if (fe != null)
                        {
                            if (fe.DataContext is QuoteDataViewModel)
                            {
                                // When the source belongs to a row, the current cell's column
                                // decides; DisplayIndex + 1 includes that column in the freeze.
                                if (DataGrid_Quote.CurrentCell.Column != null)
                                    frozonColumnIdx = DataGrid_Quote.CurrentCell.Column.DisplayIndex + 1;
                            }
                            else
                            {
                                // When the source is a header, the column is found by its header
                                // text. Single throws when no column or more than one column
                                // matches, and the catch logs it.
                                frozonColumnIdx = DataGrid_Quote.Columns.Single(c => c.Header.ToString() == fe.DataContext.ToString()).DisplayIndex + 1;
                            }
                        }
                    }
                    // An index of 0 or below freezes nothing and leaves the caption unchanged.
                    if (frozonColumnIdx > 0)
                    {
                        DataGrid_Quote.FrozenColumnCount = frozonColumnIdx;
                        menuItem.Header = Func.GetResource("TWStockSpread.MenuItem.UnLockColumn", "取消凍結").ToString();
                    }
                }
                // Cleared so that the next freeze needs a fresh right-click.
                m_intForzenCountIdx = -1;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 複製合約代號
        /// </summary>
        private void CopySymbolCode()
        {
            try
            {
                // Copies the code of the row captured on the last cell right-click.
                Clipboard.SetDataObject(m_QuoteData.ShowSymbolCode);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 複製當前頁面
        /// </summary>
        private void CopyPageSymbolCode()
        {
            try
            {
                // Starts as null. Concatenating null with a string gives that string, so each code
                // ends up followed by "\n". With no rows the value stays null, and the exception
                // from SetDataObject is logged.
                string strCopyPageCode = null;
                foreach (QuoteDataViewModel item in m_dicQuoteData.Values)
                {
                    strCopyPageCode += item.ShowSymbolCode + "\n";
                }

                Clipboard.SetDataObject(strCopyPageCode);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 加入自選
        /// </summary>
        private void AddWatchList(object sender, RoutedEventArgs e)
        {
            try
            {
                // Section names end with '.' in the INI, so the dot is restored after the trim
                // done when the menu was built.
                String Section = (sender as MenuItem).Tag.ToString();
                if (!Section.EndsWith("."))
                {
                    Section += ".";
                }
                // The broadcast payload is "section,symbol"; for example, section "My." and symbol
                // S give "My.,S".
                string addString = Section + "," + m_QuoteData.Symbol;
                // Each symbol is written as its own key with the value "1" under the section, in
                // UTF-8.
                TCoreAPI.Util.WriteString(Section, m_QuoteData.Symbol, "1", m_strTWWatchListINI_Path, "utf-8");
                Func.SendMessage(this, Define.MessageType.Broadcast, addString, "DockTrader_UpdateWatchList");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 顯示設定視窗
        /// </summary>
        private void ShowSettingWindow()
        {
            try
            {
                // A new dialog is built when none exists or the previous one reports IsLoaded;
                // otherwise the existing instance is re-pointed at this view.
                if (SettingWindow == null || SettingWindow.IsLoaded)
                    SettingWindow = new ColumnSettingView(this);
                else
                    SettingWindow.parent = this;
                Window parentWindow = Window.GetWindow(this);
                SettingWindow.Owner = parentWindow;
                // Modal, with the hosting window as owner.
                SettingWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 醒狗下單畫面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_Quote_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Same visual-tree walk as the right-click handler; clicks on headers are ignored
                // below.
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                while ((dep != null) && !(dep is DataGridCell) && !(dep is DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                if (dep == null)
                {
                    return;
                }
                if (dep is DataGridCell)
                {
                    DataGridCell cell = dep as DataGridCell;
                    // navigate further up the tree
                    while ((dep != null) && !(dep is DataGridRow))
                    {
                        dep = VisualTreeHelper.GetParent(dep);
                    }
                    DataGridRow row = dep as DataGridRow;
                    if (row != null)
                    {
                        DataGrid dataGrid = ItemsControl.ItemsControlFromItemContainer(row) as DataGrid;
                        // rowIndex has the row index
                        int rowIndex = dataGrid.ItemContainerGenerator.IndexFromContainer(row);

                        QuoteDataViewModel _Item = DataGrid_Quote.Items[rowIndex] as QuoteDataViewModel;
                        if (_Item != null)
                        {
                            // Carries the symbol and the layout name for the symbol-change
                            // message.
                            TCoreAPI.DataObject _obj = new TCoreAPI.DataObject();
                            _obj.Symbol = _Item.Symbol;
                            _obj.StrParam = m_strMyLayoutName;

		                    // Columns are identified by comparing header text with the localized
		                    // resources, so a header must match its resource string exactly.
		                    if (cell.Column.Header.ToString().Equals(Func.GetResource("TWStockSpread.QuoteDataGrid.Bid", "買價").ToString())
                                || cell.Column.Header.ToString().Equals(Func.GetResource("TWStockSpread.QuoteDataGrid.Ask", "賣價").ToString())
                                || cell.Column.Header.ToString().Equals(Func.GetResource("TWStockSpread.QuoteDataGrid.TradingPrice", "成交價").ToString()))
                            {
                                // A non-tradeable symbol returns here, which also skips the
                                // symbol-change message.
                                if (!IsTradeableFuture(_Item.Symbol))
                                {
                                    return;
                                }
                                if (cell.Column.Header.ToString().Equals(Func.GetResource("TWStockSpread.QuoteDataGrid.Bid", "買價").ToString()))
                                {
                                    // A "-" bid becomes an empty price on the message object but
                                    // is passed unchanged to the order box. The box opens with
                                    // type 2, quantity 1 and side 1 (buy).
                                    _obj.Price = _Item.ShowBid.Equals("-") ? "" : _Item.ShowBid;
                                    _obj.Side = "1";//Buy
                                    ShowOrderBox(2, _Item.Symbol, _Item.ShowSymbolName, 1, 1, _Item.ShowBid, "", this);
                                }
                                else if (cell.Column.Header.ToString().Equals(Func.GetResource("TWStockSpread.QuoteDataGrid.Ask", "賣價").ToString()))
                                {
                                    _obj.Price = _Item.ShowAsk.Equals("-") ? "" : _Item.ShowAsk;
                                    _obj.Side = "2";//Sell
                                    ShowOrderBox(2, _Item.Symbol, _Item.ShowSymbolName, 1, 2, _Item.ShowAsk, "", this);
                                }
                                else
                                {
                                    // A click on the traded-price column opens a buy box with no
                                    // price.
                                    ShowOrderBox(2, _Item.Symbol, _Item.ShowSymbolName, 1, 1, "", "", this);
                                }
                            }

                            //功能欄位點選不改商品代號
                            if (!cell.Column.Header.ToString().Equals(Func.GetResource("TWStockSpread.QuoteDataGrid.Chart", "功能").ToString()))
                            {
                                // Every column except the function column sends the symbol change.
                                Func.SendMessage(this, Define.MessageType.Execute, _obj, "I4_ChangeSymbol");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }
        /// <summary>
        /// Only symbols starting with "TC.F" are filtered; every other symbol is tradeable. HOT
        /// contracts and those ending in 999912 pass. Otherwise the last six characters must parse
        /// as a number strictly between 200000 and 300000: for example, 210000 passes and 300000
        /// fails. A symbol shorter than four characters throws, and the caller's catch handles it.
        /// </summary>
        public bool IsTradeableFuture(string symbol)
        {
            if (symbol.Substring(0, 4) == "TC.F")
            {
                if (symbol.Substring(symbol.Length - 4, 4) == ".HOT")
                {
                    return true;
                }
                if (symbol.Substring(symbol.Length - 6, 6) == "999912")
                {
                    return true;
                }
                if (symbol.Length < 6 || !int.TryParse(symbol.Substring(symbol.Length - 6, 6), out int intTemp))
                    return false;
                if (long.Parse(symbol.Substring(symbol.Length - 6, 6)) >= 300000 ||
                    long.Parse(symbol.Substring(symbol.Length - 6, 6)) <= 200000)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 顯示下單視窗
        /// </summary>
        /// <param name="type"></param>
        /// <param name="symbol"></param>
        /// <param name="symbolname"></param>
        /// <param name="qty"></param>
        /// <param name="side"></param>
        /// <param name="price"></param>
        /// <param name="strAcc"></param>
        /// <param name="userControl"></param>
        private void ShowOrderBox(int type, string symbol, string symbolname, int qty, int side, string price, string strAcc, UserControl userControl = null)
        {
            try
            {
                // Forwards all arguments plus this view's layout name to the shared order-box
                // control; failures are only logged.
                MainOrderBoxControl.ShowOrderBox(type, symbol, symbolname, qty, side, price, strAcc, userControl, m_strMyLayoutName);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 負責排序
        /// </summary>
        private void DataGrid_Quote_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                if (e.Column.Header != null && !String.IsNullOrEmpty(e.Column.Header.ToString()))
                {
                    // The event is marked handled, so the grid's own sort is replaced by the
                    // custom one below.
                    e.Handled = true;
                    if (m_strSortHeader == null || !m_strSortHeader.Equals(e.Column.Header.ToString()))
                    {
                        m_strSortHeader = e.Column.Header.ToString();
                        m_intSortCount = 0;
                    }
                    m_intSortCount++;
                    // The cycle is ascending on click 1, descending on click 2 and unsorted on
                    // click 3, after which it starts over.
                    if (m_intSortCount == 3)
                    {
                        m_intSortCount = 0;
                        ClearSort(sender, e.Column);
                    }
                    else
                    {
                        SmartSort(sender, e.Column);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="dataGridColumn"></param>
        private void SmartSort(object sender, DataGridColumn dataGridColumn)
        {
            try
            {
                ListSortDirection sortDirection;

                // A null or descending direction turns into ascending, and ascending turns into
                // descending.
                if (dataGridColumn.SortDirection == ListSortDirection.Ascending)
                {
                    sortDirection = ListSortDirection.Descending;
                }
                else
                {
                    sortDirection = ListSortDirection.Ascending;
                }
                dataGridColumn.SortDirection = sortDirection;

                //透過下面兩個方式Client端排序
                var view = (System.Windows.Data.ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView((sender as DataGrid).ItemsSource);
                // Columns without a SortMemberPath, such as template columns, sort by
                // ShowSymbolName.
                if (String.IsNullOrEmpty(dataGridColumn.SortMemberPath))
                {
                    view.CustomSort = new SmartSorter(sortDirection, "ShowSymbolName");
                }
                else
                {
                    view.CustomSort = new SmartSorter(sortDirection, dataGridColumn.SortMemberPath);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 清除
        /// </summary>
        /// <param name="dataGridColumn"></param>
        private void ClearSort(object sender, DataGridColumn dataGridColumn)
        {
            try
            {
                // Clears the column's arrow and the view's comparer, so the rows return to source
                // order.
                dataGridColumn.SortDirection = null;
                var view = (System.Windows.Data.ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView((sender as DataGrid).ItemsSource);
                view.CustomSort = null;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Prefixes each message with the class name and the calling member's name, which
        /// CallerMemberName supplies; for example, "[TWStockSpreadView][doStatus]...".
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName]string strCaller = null)
        {
            TWStockSpreadModule.WriteLog($"[TWStockSpreadView][{strCaller}]{strMsg}", this, bIsException);
        }

        /// <summary>
        /// Win32 import that fills retByte with the section names of the INI file at filePath, each
        /// ending in a null character, and returns the number of characters copied.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileSectionNames")]
        private extern static int GetPrivateProfileSectionNames(byte[] retByte, int size, string filePath);

        /// <summary>
        /// 寫INI
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private extern static long WritePrivateProfileString(string section, string key, string val, string filePath);
    }
}
