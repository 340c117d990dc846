/*
 * A user control that queries option netting positions for the selected account and submits
 * netting orders. The constructor builds the view model, registers for framework messages, and
 * wires two 10-second DispatcherTimers. doSearch and Button_OK_Click each disable the buttons,
 * start a timer whose tick re-enables them, and call TradeAPI.GeneralQuery on a new thread.
 * Clicking a report row puts that row into slot 0 of the offset grid, which the OK button then
 * validates against the order quantity. OnFrameworkMessageEx tracks the current account and search
 * time and triggers one automatic search once an account is known. The control also exports
 * visible report columns to CSV and sorts columns through SmartSorter.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using I4Framework;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;
using TCoreAPI;
using Microsoft.Win32;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Threading;
using System.Collections;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Media;
using TWOptionOffset.Models;
using TWOptionOffset.ViewModels;
using Xceed.Wpf.Toolkit;

namespace TWOptionOffset.Views
{
    /// <summary>
    /// Interaction logic for TWOptionOffsetView.xaml
    /// </summary>
    public partial class TWOptionOffsetView : UserControl
    {
        /// <summary>
        /// This is the same object as DataContext. Its parent field points back to this view, and
        /// both are set in the constructor.
        /// </summary>
        public TWOptionOffsetViewModel ViewModel;
        /// <summary>
        /// Set to true when a report cell click copies a row into the offset grid, and to false
        /// when the click lands on a header or outside any cell.
        /// </summary>
        private bool m_bIsDataGrid = false;
        /// <summary>
        /// Ensures the automatic search runs only for the first DockTrader_SelectedAccount message
        /// that leaves an account selected.
        /// </summary>
        private bool m_bIsFirstGetSelectedAccount = true;
        /// <summary>
        /// Started by doSearch. Its tick, doSearchStatus, stops it, so each Start yields one
        /// timeout.
        /// </summary>
        public DispatcherTimer m_SearchTimeout;
        /// <summary>
        /// Started by Button_OK_Click. Its tick, doOrderStatus, stops it and re-enables the
        /// buttons.
        /// </summary>
        public DispatcherTimer m_OrderTimeout;
        /// <summary>
        /// Loaded can fire again whenever the control is re-added to the visual tree. This flag
        /// limits the placeholder row to the first load.
        /// </summary>
        private bool m_bIsFirstLoaded = true;

        #region 資料處理
        public TWOptionOffsetView()
        {
            try
            {

                InitializeComponent();
                // DataContext must be assigned before ViewModel is read from it. SetSystemFontSize
                // below writes to ViewModel, so it has to come after this.
                DataContext = new TWOptionOffsetViewModel();
                ViewModel = DataContext as TWOptionOffsetViewModel;
                ViewModel.parent = this;

                // 調整系統字體
                SetSystemFontSize();

                // Both the spin buttons and the mouse wheel change OrderQty by one, with a floor
                // of 0.
                ButtonSpinner_Qty.Spin += new EventHandler<SpinEventArgs>(ButtonSpinner_Qty_Spin);
                ButtonSpinner_Qty.PreviewMouseWheel += new MouseWheelEventHandler(ButtonSpinner_Qty_PreviewMouseWheel);

                // 註冊Framework Message
                Func.RegisterMessage(this, "DockTrader_SystemTime");
                Func.RegisterMessage(this, "DockTrader_SelectedAccount");
                Func.RegisterMessage(this, "DockTrader_ChangeAccount");

                // 初始查詢Timeout Timer
                m_SearchTimeout = new DispatcherTimer();
                m_SearchTimeout.Tick += new EventHandler(doSearchStatus);
                // A DispatcherTimer ticks on the UI thread, so the timeout handlers can change
                // bound view model properties directly.
                m_SearchTimeout.Interval = TimeSpan.FromMilliseconds(10000);

                // 平倉委託Timeout
                m_OrderTimeout = new DispatcherTimer();
                m_OrderTimeout.Tick += new EventHandler(doOrderStatus);
                m_OrderTimeout.Interval = TimeSpan.FromMilliseconds(10000);

                // Paired with ViewModel.UnSetServiceEvents in Widget_Unloaded, which runs only
                // when the control has no parent.
                ViewModel.SetServiceEvents();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Clears both grids, then puts one blank row into the offset grid. This keeps
        /// listOffsetDataGrid[0] present for Button_OK_Click and for the row-click replacement.
        /// Collection changes go through Dispatcher.Invoke, so callers on other threads can use
        /// this method.
        /// </summary>
        public void IniData()
        {
            try
            {

                // 清空資料表
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ViewModel.listReportDataGrid.Clear();
                    ViewModel.listOffsetDataGrid.Clear();
                });

                // The blank row has a null Symbol, which Button_OK_Click reports as no product
                // selected.
                GridDataViewModel dataChild = new GridDataViewModel();

                // 加入樹狀結構之子資料
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ViewModel.listOffsetDataGrid.Add(dataChild);
                });
            }

            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Runs only when EnableFontSize is "1". FontSize "1", "2" or "3" selects the small, medium
        /// or large common property, and each defaults to "13". Any other FontSize leaves strResult
        /// null, so SystemFontSize is unchanged. For example, FontSize "2" reads
        /// DockTrader.FontSize.Medium.
        /// </summary>
        public void SetSystemFontSize()
        {
            try
            {
                // 是否啟用本功能
                if (Func.GetAppGlobalPermanentData("EnableFontSize", "0").ToString().Equals("1"))
                {
                    string strFontSize = Func.GetAppGlobalPermanentData("FontSize", "1").ToString();
                    string strResult = null;

                    // 小
                    if (strFontSize.Equals("1"))
                    {
                        strResult = Func.GetAppCommonProperty("DockTrader.FontSize.Small", "13").ToString();
                    }
                    // 中
                    else if (strFontSize.Equals("2"))
                    {
                        strResult = Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString();
                    }
                    // 大
                    else if (strFontSize.Equals("3"))
                    {
                        strResult = Func.GetAppCommonProperty("DockTrader.FontSize.Large", "13").ToString();
                    }

                    if (!string.IsNullOrEmpty(strResult))
                    {
                        int nSystemFontSize = 0;
                        // Text that fails to parse leaves nSystemFontSize at 0, and that 0 is
                        // still assigned.
                        int.TryParse(strResult, out nSystemFontSize);
                        ViewModel.SystemFontSize = nSystemFontSize;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region 事件處理
        private void Widget_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the first load adds the placeholder row. Later loads keep whatever the
                // offset grid already holds.
                if (m_bIsFirstLoaded)
                {
                    m_bIsFirstLoaded = false;
                    GridDataViewModel dataChild = new GridDataViewModel();

                    // 加入樹狀結構之子資料
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ViewModel.listOffsetDataGrid.Add(dataChild);
                    });
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void Widget_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unloaded also fires when the control is moved between containers while still
                // attached. Message and service registrations are released only when Parent is
                // null.
                if (this.Parent == null) // It's parent is null,it is the real closing.
                {
                    Func.UnRegisterMessage(this, "DockTrader_SystemTime");
                    ViewModel.UnSetServiceEvents();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region 查詢_事件處理       

        private void Button_Search_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                doSearch();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Requires m_NowAccount and TradeAPI. If TradeAPI is null, the method returns before the
        /// buttons are disabled, so the UI stays usable. If there is no account, it shows a dialog
        /// and restores the buttons and overlay.
        /// </summary>
        public void doSearch()
        {
            try
            {
                WriteLog("doSearch");
                // Asks for the system time. The reply comes back through OnFrameworkMessageEx as
                // "<hash>.<time>" and fills SearchTime.
                Func.SendMessage(this, I4Framework.Define.MessageType.USER, null, "DockTrader_SystemTime");

                // 查詢前帳號不為NULL
                if (ViewModel.m_NowAccount != null)
                {
                    // Uses the same "Broker-Account" form as GridDataViewModel.Account, so rows
                    // returned for this mask can pass the account check in Button_OK_Click.
                    string strAccountMask = ViewModel.m_NowAccount.BrokerID + "-" + ViewModel.m_NowAccount.Account;
                    string strParam = "ACCOUNT_MASK=" + strAccountMask;
                    string strFunc = "OptionNettingQuery";

                    WriteLog(string.Format("ThreadID = {0}, Param = {1}, Func = OptionNettingQuery", ViewModel.m_intThreadID, strParam));

                    if (ViewModel.TradeAPI == null)
                    {
                        WriteLog("TradeAPI == null");
                        return;
                    }

                    // 點擊後Button不能用
                    ViewModel.SearchButtonIsEnable = false;
                    ViewModel.ExcelButtonIsEnable = false;
                    ViewModel.OKButtonIsEnable = false;
     

                    // 按[查詢]後顯示「查詢階段Border」--------------------------
                    ViewModel.SearchBorderText = Func.GetResource("OptionLottery.Bording.SearchIng", "查詢中").ToString();
                    ViewModel.SearchBorderVisibility = Visibility.Visible;
                    // 啟動timer
                    m_SearchTimeout.Start();

                    // 清空datagrid
                    IniData();
                    

                    // 啟動thread做查詢功能---------------------
                    Thread t = new Thread(() =>
                    {
                        // The query runs off the UI thread. The lambda captures the local function
                        // name, parameter and mask, and this method does not consume any reply.
                        ViewModel.TradeAPI.GeneralQuery(ViewModel.m_intThreadID, strFunc, strParam, 1, strAccountMask);
                    });
                    // A new Thread is a foreground thread by default, so an unfinished query keeps
                    // the process alive.
                    t.Start();
                    //-------------------------------------------
                }
                else
                {
                    // Shows a modal dialog with only the yes button visible. Execution continues
                    // after it is closed.
                    Window parentWindow = Window.GetWindow(this);
                    DialogWindow d1 = new DialogWindow(false)
                    {
                        Owner = parentWindow,
                        txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.SelectAccountIsEmpty", "選擇帳號為空。").ToString() },
                        Width = 350,
                        btn_no = { Visibility = Visibility.Hidden }
                    };
                    d1.ShowDialog();

                    // 點擊後Button能用
                    ViewModel.SearchButtonIsEnable = true;
                    ViewModel.ExcelButtonIsEnable = true;
                    ViewModel.OKButtonIsEnable = true;

                    // 查詢完成隱藏「查詢階段Border」
                    ViewModel.SearchBorderVisibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Runs when the search timer fires; it stops the timer, re-enables buttons and changes the
        /// overlay text, leaving the overlay visible.
        /// </summary>
        public void doSearchStatus(object sender, EventArgs e)
        {
            try
            {
                // Stopping here makes the timeout fire once for each search.
                m_SearchTimeout.Stop();
                WriteLog("Search TimeOut");
                // 按[查詢]後顯示「查詢階段Border」TimeOut
                ViewModel.SearchBorderText = Func.GetResource("OptionLottery.Bording.SearchOverTime", "查詢逾時").ToString();

                // 點擊按鈕能用
                ViewModel.SearchButtonIsEnable = true;
                ViewModel.ExcelButtonIsEnable = true;
                ViewModel.OKButtonIsEnable = true;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion
    
        #region 查詢畫面 DataGrid 資料
        /// <summary>
        /// Builds CSV text. The first line holds the visible column headers separated by ", ". Each
        /// following line holds one report row's visible cell values, with commas removed. The text
        /// is saved only if the user confirms the save dialog.
        /// </summary>
        private void Button_Excel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                foreach (DataGridColumn column in DataGrid_Report.Columns)
                {
                    if (column.Visibility == Visibility.Visible)
                    {
                        // The first visible header gets no leading separator. Every later header
                        // is prefixed with ", ".
                        if (sb.Length == 0)
                        {
                            sb.Append(column.Header);
                        }
                        else
                        {
                            sb.Append(String.Format(", {0}", column.Header));
                        }
                    }
                }

                sb.Append(Environment.NewLine);

                foreach (GridDataViewModel row in ViewModel.listReportDataGrid)
                {
                    // With row virtualization, an off-screen item may have no container.
                    // ScrollIntoView is tried once to create one. A row that still has no
                    // container is left out of the file.
                    DataGridRow r = DataGrid_Report.ItemContainerGenerator.ContainerFromItem(row) as DataGridRow;

                    if (r == null)
                    {
                        DataGrid_Report.ScrollIntoView(row);
                        r = DataGrid_Report.ItemContainerGenerator.ContainerFromItem(row) as DataGridRow;
                    }

                    if (r != null)
                    {
                        for (int intCount = 0; intCount < DataGrid_Report.Columns.Count; intCount++)
                        {

                            // 判斷每一column是否隱藏
                            if (DataGrid_Report.Columns[intCount].Visibility == Visibility.Visible)
                            {
                                // 每一column
                                TextBlock c = DataGrid_Report.Columns[intCount].GetCellContent(r) as TextBlock;

                                // A cell that is not realized is scrolled into view once. If it
                                // still has no TextBlock, the bound property is read instead.
                                if (c == null)
                                {
                                    DataGrid_Report.ScrollIntoView(r, DataGrid_Report.Columns[intCount]);
                                    c = DataGrid_Report.Columns[intCount].GetCellContent(r) as TextBlock;
                                }

                                string strValue = "";

                                if (c != null)
                                {
                                    strValue = c.Text;
                                    // Commas are removed because the comma is the field separator.
                                    // For example, a cell showing "1,234" is written as "1234".
                                    if (strValue.IndexOf(',') >= 0)
                                        strValue = c.Text.Replace(",", "");
                                }
                                else
                                {
                                    DataGridTextColumn c1 = DataGrid_Report.Columns[intCount] as DataGridTextColumn;

                                    if (c1 != null)
                                    {
                                        Binding binding1 = c1.Binding as Binding;

                                        if (binding1 != null && binding1.Path != null)
                                        {
                                            string strColName = binding1.Path.Path;
                                            // The binding path is used as a property name on
                                            // GridDataViewModel, so this fallback works only for
                                            // simple single-property paths.
                                            object objValue = row.GetType().GetProperty(strColName).GetValue(row, null);
                                            if (objValue != null)
                                            {
                                                strValue = objValue.ToString().Replace(",", "");
                                            }
                                        }
                                    }
                                }

                                // The value is appended after ", " except when the column index is
                                // 0.
                                if (intCount == 0)
                                {
                                    sb.Append(strValue);
                                }
                                else
                                {
                                    sb.Append(", " + strValue);

                                }
                            }
                        }
                        sb.Append(Environment.NewLine);
                    }
                }

                SaveFileDialog DataGridDialog = new SaveFileDialog()
                {
                    Filter = "CSV File|*.csv",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Title = Func.GetResource("OptionLottery.Button.EXCEL.Title", "匯出檔案").ToString(),
                    FileName = Func.GetResource("OptionLottery.Button.EXCEL.FileName", "選擇權互抵").ToString() + ".csv"
                };

                if (DataGridDialog.ShowDialog() == true)
                {
                    // Encoding.UTF8 writes a byte order mark before the text, so the non-ASCII
                    // headers keep their encoding when the file is opened.
                    File.WriteAllText(DataGridDialog.FileName, sb.ToString(), Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region 平倉_事件處理

        /// <summary>
        /// Checks run in this order: no product selected, account mismatch with the current
        /// account, order quantity above the held quantity, then order quantity of zero. The first
        /// failure shows its message and stops. For example, OrderQty "5" with row Qty "3" gives
        /// the over-quantity message, and an empty OrderQty parses to 0 and gives the zero message.
        /// With no current account, building the mask throws and the click is only logged.
        /// </summary>
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The mask uses the same "Broker-Account" form as GridDataViewModel.Account, so
                // the equality check below compares like with like.
                string strAccountMask = ViewModel.m_NowAccount.BrokerID + "-" + ViewModel.m_NowAccount.Account;

                // 判斷是否可委託

                // 委託數量不可以為0
                string strOrderQty = ViewModel.OrderQty; // TextBox的Text
                int intOrderQty = 0;
                int.TryParse(strOrderQty, out intOrderQty);
                // 委託商品留倉口數
                string strQty = ViewModel.listOffsetDataGrid[0].Qty;
                int intQty = 0;
                // Unparsable text for either quantity becomes 0. That means a non-numeric held
                // quantity rejects any positive order as too large.
                int.TryParse(strQty, out intQty);

                // 委託代碼
                string strSymbol = ViewModel.listOffsetDataGrid[0].Symbol;

                // 作為判斷是否可委託用的暫存string
                string strDialog = null;


                // 選擇的datasGrid是未知的
                if (ViewModel.listOffsetDataGrid[0].Symbol == null)
                {
                    strDialog = Func.GetResource("OptionLottery.ErrorDialog.NoSelectData", "未選取商品。").ToString();
                }
                // datagrid選取的帳號和選擇帳號不相符
                else if (!ViewModel.listOffsetDataGrid[0].Account.Equals(strAccountMask))
                {
                    strDialog = Func.GetResource("OptionLottery.ErrorDialog.AccountNotSame", "帳號與所選商品帳號不一致。").ToString();
                }
                // 委託數量 > 留倉之口數
                else if (intOrderQty > intQty)
                {
                    strDialog = Func.GetResource("OptionLottery.ErrorDialog.OrderQtyOverThanDataQty", "委託口數大於留倉口數。").ToString();
                }
                // 委託數量等於0
                else if (intOrderQty == 0)
                {
                    strDialog = Func.GetResource("OptionLottery.ErrorDialog.OrderQtyIsZero", "委託口數為0。").ToString();
                }

                // strDialog有值才會顯示警示視窗
                if (!string.IsNullOrEmpty(strDialog))
                {
                    Window parentWindow = Window.GetWindow(this);

                    DialogWindow d1 = new DialogWindow(false)
                    {
                        Owner = parentWindow,
                        txtBlock1 = { Text = strDialog },
                        Width = 350,
                        btn_no = { Visibility = Visibility.Hidden }
                    };
                    d1.ShowDialog();
                }
                // 一切正常
                else
                {
                    // The order text is sent as typed, not as the parsed number. For example, mask
                    // "B-A", quantity "2" and symbol "S" give
                    // "ACCOUNT_MASK=B-A&VOLUME=2&SYMBOL=S".
                    string strParam = "ACCOUNT_MASK=" + strAccountMask + "&VOLUME=" + strOrderQty + "&SYMBOL=" + strSymbol;
                    string strFunc = "OptionNettingApply";

                    WriteLog(string.Format("ThreadID = {0}, Param = {1}, Func = OptionNettingApply", ViewModel.m_intThreadID, strParam));

                    if (ViewModel.TradeAPI == null)
                    {
                        WriteLog("TradeAPI == null");
                        return;
                    }

                    // 平倉委託中，按鈕不能用
                    ViewModel.SearchButtonIsEnable = false;
                    ViewModel.ExcelButtonIsEnable = false;
                    ViewModel.OKButtonIsEnable = false;

                    // The buttons stay disabled until this timer's tick calls doOrderStatus about
                    // 10 seconds later.
                    m_OrderTimeout.Start();

                    // 啟動thread做查詢功能
                    Thread t = new Thread(() =>
                    {
                        // Uses the same GeneralQuery call as doSearch, but with the apply
                        // function. It runs on its own thread, and any reply is not consumed here.
                        ViewModel.TradeAPI.GeneralQuery(ViewModel.m_intThreadID, strFunc, strParam, 1, strAccountMask);
                    });
                    t.Start();

                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Runs when the order timer fires; it stops the timer and re-enables the buttons.
        /// </summary>
        public void doOrderStatus(object sender, EventArgs e)
        {
            try
            {
                // Stopping here makes the order timeout fire once for each order.
                m_OrderTimeout.Stop();
                WriteLog("Order TimeOut");
                // 平倉委託TimeOut
                ViewModel.SearchButtonIsEnable = true;
                ViewModel.ExcelButtonIsEnable = true;
                ViewModel.OKButtonIsEnable = true;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        #endregion

        #region 直接執行OnFrameworkMessageEx功能

        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Group is the message name registered in the constructor. Names not listed below
                // are ignored.
                switch (Group.ToString())
                {
                    case "DockTrader_SystemTime":
                        {
                            string sHashCode;
                            sHashCode = GetHashCode().ToString();

                            // The time reply has the form "<hash>.<time>". It is applied only when
                            // the first part equals this control's hash code, so replies meant for
                            // other widgets are skipped. For example, hash 1234 and
                            // "1234.09:30:00" set SearchTime to "09:30:00".
                            string[] sMsgTmp = (MsgData as string).Split(new char[] { '.' });

                            if (sMsgTmp.Length > 1)
                            {
                                if (sHashCode.Equals(sMsgTmp[0]))
                                {
                                    if (!string.IsNullOrEmpty(sMsgTmp[1]))
                                    {
                                        ViewModel.SearchTime = sMsgTmp[1];
                                    }
                                    else
                                    {
                                        // 時間為空時重新索取系統時間
                                        Func.SendMessage(this, I4Framework.Define.MessageType.USER, null, "DockTrader_SystemTime");
                                    }
                                }
                            }
                            break;
                        }

                    case "DockTrader_SelectedAccount":
                        {
                            string msgData = MsgData as String;

                            // A key that is not in m_dicAccount leaves m_NowAccount unchanged.
                            if (ViewModel.m_dicAccount.ContainsKey(msgData))
                            {
                                ViewModel.m_NowAccount = ViewModel.m_dicAccount[msgData];
                            }

                            // The search runs once, on the first message that leaves an account
                            // selected, whether that account is new or already set.
                            if (ViewModel.m_NowAccount != null && m_bIsFirstGetSelectedAccount)
                            {
                                m_bIsFirstGetSelectedAccount = false;
                                // 開啟網頁之後即接受到使用者選取帳號並自動進行一次查詢
                                doSearch();
                            }
                            break;
                        }

                    case "DockTrader_ChangeAccount":
                        {
                            string msgData = MsgData as String;
                            // Changing the account does not trigger a search. The offset row keeps
                            // its old account, so Button_OK_Click reports an account mismatch
                            // until a row for the new account is selected.
                            if (ViewModel.m_dicAccount.ContainsKey(msgData))
                            {
                                ViewModel.m_NowAccount = ViewModel.m_dicAccount[msgData];
                            }

                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region 委託數量按鈕
        // 只能輸入整數
        private void IntegerValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // Input is rejected if it contains any non-digit. Setting Handled discards the
                // typed text, so minus signs and decimal points cannot be typed.
                Regex regex = new Regex("[^0-9]+");
                e.Handled = regex.IsMatch(e.Text);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void ButtonSpinner_Qty_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                // A disabled spinner leaves OrderQty unchanged.
                if (!ButtonSpinner_Qty.IsEnabled)
                    return;
                int intSpinner_Qty = 0;
                // Text that fails to parse counts as 0. For example, "abc" plus one becomes "1",
                // and "0" minus one is clamped back to "0".
                int.TryParse(ViewModel.OrderQty, out intSpinner_Qty);
                if (e.Direction == SpinDirection.Increase)
                {
                    intSpinner_Qty++;
                }
                else
                {
                    intSpinner_Qty--;
                }
                if (intSpinner_Qty < 0)
                {
                    ViewModel.OrderQty = "0";
                }
                else
                {
                    ViewModel.OrderQty = intSpinner_Qty.ToString();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void ButtonSpinner_Qty_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (!ButtonSpinner_Qty.IsEnabled)
                    return;
                int intSpinner_Qty = 0;
                int.TryParse(ViewModel.OrderQty, out intSpinner_Qty);
                // A Delta of zero leaves the count unchanged. OrderQty is still rewritten, which
                // turns unparsable text into "0".
                if (e.Delta > 0)
                {
                    intSpinner_Qty++;
                }
                else if (e.Delta < 0)
                {
                    intSpinner_Qty--;
                }
                if (intSpinner_Qty < 0)
                {
                    ViewModel.OrderQty = "0";
                }
                else
                {
                    ViewModel.OrderQty = intSpinner_Qty.ToString();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region 資料報表(DataGrid_Report)
        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest cell or column header.
        /// A header click, or a click outside any cell, clears m_bIsDataGrid and changes nothing
        /// else. A cell click continues up to the row and puts that row into the offset grid.
        /// </summary>
        private void DataGrid_Report_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
         {
            try
            {
                //滑鼠選中 DataGridCell
                DependencyObject ObjectClick = (DependencyObject)e.OriginalSource;
                while ((ObjectClick != null) && !(ObjectClick is DataGridCell) && !(
                       ObjectClick is DataGridColumnHeader))
                    ObjectClick = VisualTreeHelper.GetParent(ObjectClick);

                if (ObjectClick == null)
                {
                    m_bIsDataGrid = false;
                    return;
                }

                if (ObjectClick is DataGridColumnHeader)
                {
                    m_bIsDataGrid = false;
                    return;
                }

                if (ObjectClick is DataGridCell)
                {
                    while (ObjectClick != null&&!(ObjectClick is DataGridRow))
                    {
                        ObjectClick = VisualTreeHelper.GetParent(ObjectClick);
                    }
                    if (ObjectClick is DataGridRow)
                    {
                        // The index comes from the container generator, and DataGrid_Report.Items
                        // is the same sorted view, so the index still points at the clicked item
                        // after SmartSort.
                        int selectedIndex = ItemsControl.ItemsControlFromItemContainer(ObjectClick).ItemContainerGenerator.IndexFromContainer(ObjectClick);
                        GridDataViewModel data = DataGrid_Report.Items[selectedIndex] as GridDataViewModel;

                        if (data != null)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // Slot 0 receives the same GridDataViewModel instance as the
                                // report row, not a copy. Button_OK_Click validates and orders
                                // from this slot.
                                ViewModel.listOffsetDataGrid[0] = data;
                            });

                            m_bIsDataGrid = true;

                            //按下Cell後才能進行互抵點擊BUTTON
                            if (DataGrid_Report.CurrentCell.Column != null)
                            {
                                e.Handled = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void DataGrid_Report_Sorting(object sender, DataGridSortingEventArgs e)
        {
            try
            {
                // Marking the event handled suppresses the DataGrid's built-in sort, so only
                // SmartSorter's ordering applies.
                e.Handled = true;
                SmartSort(sender, e.Column);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void SmartSort(object sender, DataGridColumn dataGridColumn)
        {
            try
            {
                // Any state other than Ascending, whether null or Descending, becomes Ascending.
                // The first click sorts ascending and the second sorts descending.
                ListSortDirection newDirection = (dataGridColumn.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
                // The cast needs the ItemsSource view to be a ListCollectionView, which WPF
                // creates for IList sources. Setting CustomSort re-sorts the view with SmartSorter
                // by the column's SortMemberPath.
                dataGridColumn.SortDirection = newDirection;

                ((ListCollectionView)CollectionViewSource.GetDefaultView((sender as DataGrid).ItemsSource)).CustomSort = new SmartSorter(newDirection, dataGridColumn.SortMemberPath);

            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region Log
        /// <summary>
        /// CallerMemberName fills strCaller, so each line from the view is tagged with the method
        /// that wrote it.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            TWOptionOffsetModule.WriteLog(string.Format("[{0}][{1}]{2}", "TWOptionOffsetView", strCaller, strMsg), this, bIsException);
        }
        #endregion
    }

    // 自訂義DataGrid的Column 排序
    public class SmartSorter : IComparer
    {
        public ListSortDirection _direction { get; private set; }

        /// <summary>
        /// This is the column's SortMemberPath. It is read through GridDataViewModel's string
        /// indexer, so it must name a public property of that class.
        /// </summary>
        private string _colName;

        public SmartSorter(ListSortDirection direction, string colName)
        {
            _direction = direction;
            _colName = colName;
        }

        /// <summary>
        /// Both items must be GridDataViewModel. A null value in x sorts before y, and a null value
        /// in y sorts after x, whatever the direction.
        /// </summary>
        public int Compare(Object x, Object y)
        {
            GridDataViewModel dvmX = x as GridDataViewModel;
            GridDataViewModel dvmY = y as GridDataViewModel;

            if (dvmX[_colName] == null)
                return -1;

            if (dvmY[_colName] == null)
                return 1;

            string strX = dvmX[_colName].ToString();
            string strY = dvmY[_colName].ToString();

            decimal decX;
            // Either side counts as numeric if it parses. A side that fails to parse is compared
            // as decimal 0. For example, ascending "9" sorts before "10", which plain text
            // comparison would reverse, and "abc" sorts before "12".
            bool boolX = Decimal.TryParse(strX, out decX);
            decimal decY;
            bool boolY = Decimal.TryParse(strY, out decY);

            if (boolX || boolY)
            {
                return (_direction == ListSortDirection.Ascending) ? decX.CompareTo(decY) : decY.CompareTo(decX);
            }
            else
            {
                // When neither value parses, they are compared as text with String.CompareTo,
                // which uses current-culture rules.
                return (_direction == ListSortDirection.Ascending) ? strX.CompareTo(strY) : strY.CompareTo(strX);
            }
        }
    }
}
