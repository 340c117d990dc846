/*
 * Backs a dialog that lets the user choose which columns of the parent quote grid are shown. Each
 * time the window becomes visible it centres itself on the parent's window and reads the grid's
 * headers and visibility by display position into two parallel lists. It then rebuilds the bound
 * row collection from those lists. Row checkbox clicks and the header checkbox write visibility
 * back onto the grid columns, matched by header text, and then call the parent's
 * SaveColumnSetting. Closing is turned into hiding, so one instance is reused across openings.
 */
using I4Framework;
using I4Framework.Base;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using TWStockQuote.Views;
using TWStockQuote.ViewModels;

namespace TWStockQuote.Views
{
    /// <summary>
    /// ColumnSetting.xaml 的互動邏輯
    /// </summary>
    public partial class ColumnSettingView : Window
    {
        /// <summary>
        /// 呼叫此視窗的Parent
        /// </summary>
        public TWStockQuoteView parent;

        #region Default

        /// <summary>
        /// 類別範本
        /// </summary>
        /// <param name="view"></param>
        public ColumnSettingView(TWStockQuoteView view)
        {
            // InitializeComponent must run first, because the named controls used further down
            // only exist after it.
            InitializeComponent();
            // Kept for positioning the dialog and for reading and changing its DataGrid_Quote
            // columns in the handlers below.
            parent = view;

            Icon = Application.Current.MainWindow.Icon;

            // The refresh is driven by visibility changes, not by loading, because the hidden
            // window is shown again instead of being created again.
            this.IsVisibleChanged += ColumnSetting_IsVisibleChanged;
            this.Closing += ColumnSetting_Closing;

            //每次啟動Query欄位，避免動態變更欄位
            this.DataGrid_ColumnSetting.ItemsSource = m_obsColData;

            //變色
            this.CheckBox_Flash.IsChecked = TWStockQuoteModule.m_bIsUpdateChangeColor;
        }

        /// <summary>
        /// 重覆多次訂閱改寫 而APPLY的函式OnApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Template parts are looked up by name and hooked only if present with the expected
            // type, so a template without them leaves those handlers unattached instead of
            // failing.
            try
            {
                if (this.GetTemplateChild("PART_Close") is Button partButtonClose)
                {
                    partButtonClose.Click += Button_Close_Click;
                }

                if (this.GetTemplateChild("PART_TITLEBAR") is Border partBorder)
                {
                    partBorder.MouseLeftButtonDown += Border_Move_MouseLeftButtonDown;
                }
            }
            catch (System.Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 按下右上關閉鈕-1
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Close goes through ColumnSetting_Closing, which cancels it and hides the window.
                this.Close();
            }
            catch (System.Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 按下拉住Title-1
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_Move_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left mouse button is no longer down; that case is caught
                // and logged.
                this.DragMove();
            }
            catch (System.Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Initial()
        {
            try
            {
                // Both lists are rebuilt at the grid's current column count, with empty names and
                // true as placeholders, so Reset can assign by DisplayIndex without going out of
                // range.
                m_listColumnOrder.Clear();
                m_listColumnVisibility.Clear();

                for (int i = 0; i < parent.DataGrid_Quote.Columns.Count; i++)
                {
                    m_listColumnOrder.Add("");
                    m_listColumnVisibility.Add(true);
                }
            }
            catch (System.Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 重置
        /// </summary>
        private void Reset()
        {
            try
            {
                Initial();

                if (parent != null)
                {
                    foreach (var column in parent.DataGrid_Quote.Columns)
                    {
                        // Only template and text columns are listed; any other column kind keeps
                        // its empty placeholder and so produces no row.
                        if (column is DataGridTemplateColumn || column is DataGridTextColumn)
                        {
                            // DisplayIndex is the on-screen position, so rows follow the order the
                            // user sees, e.g. headers A at DisplayIndex 1 and B at 0 give the list
                            // [B, A].
                            int i = column.DisplayIndex;

                            // A column with a null or empty header also keeps its empty
                            // placeholder.
                            if (column.Header != null && !string.IsNullOrEmpty(column.Header.ToString()) && !column.Header.ToString().Equals(""))
                            {
                                m_listColumnOrder[i] = column.Header.ToString();
                                m_listColumnVisibility[i] = column.Visibility == Visibility.Visible;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 啟動時重新載入
        /// </summary>
        private void ReloadColumn()
        {
            try
            {
                // The collection is cleared and refilled instead of replaced, so the ItemsSource
                // set in the constructor keeps seeing it.
                m_obsColData.Clear();

                for (int i = 0; i < m_listColumnOrder.Count; i++)
                {
                    string strName = m_listColumnOrder[i];

                    bool bVisible = false;

                    // Guards against a visibility list shorter than the name list; a missing entry
                    // is treated as hidden.
                    if (m_listColumnVisibility.Count - 1 >= i)
                    {
                        bVisible = m_listColumnVisibility[i];
                    }

                    // Empty names are placeholders left by Initial and are skipped, e.g. order [B,
                    // "", A] yields two rows.
                    if (!string.IsNullOrEmpty(strName))
                    {
                        // Each row also gets the parent view model's system font size.
                        m_obsColData.Add(new ColumnSettingViewModel(strName, bVisible, parent.ViewModel.SystemFontSize));
                    }
                }
            }
            catch (System.Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 啟動時執行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // 考慮時，視窗顯示位置
                if (this.Visibility == Visibility.Visible)
                {
                    Window win = Window.GetWindow(parent);
                    // When the parent's window is maximised, placement is left to
                    // Util.ShowWindowInCurrentScreen; otherwise the dialog is centred on it, e.g.
                    // Left 100, Width 800 and dialog Width 400 give Left = 100 + 400 − 200 = 300.
                    if (win.WindowState == WindowState.Maximized)
                    {
                        Util.ShowWindowInCurrentScreen(this);
                    }
                    else
                    {
                        this.Left = win.Left + (win.Width / 2) - (this.Width / 2);
                        this.Top = win.Top + (win.Height / 2) - (this.Height / 2);
                    }

                    // Order and visibility are read from the grid and the rows are rebuilt every
                    // time the window shows.
                    Reset();

                    if (m_bIsFirstLoaded)
                    {
                        m_bIsFirstLoaded = false;
                    }
                    ReloadColumn();
                }
            }
            catch (System.Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 關閉ColumnSetting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnSetting_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                this.Hide();        // 為保留自訂設定，先Hide()不Close()
                // Cancelling the close keeps the instance alive, so the same window and its rows
                // can be shown again.
                e.Cancel = true;
            }
            catch (System.Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Check Box是否勾選
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkbox = sender as CheckBox;

                // Scans the rows for any checked column; if none is left, the clicked box is set
                // back to checked so the user cannot clear the last one this way.
                bool bHasCheck = false;
                foreach (var ccsdb in m_obsColData)
                {
                    if (ccsdb.Check)
                    {
                        bHasCheck = true;
                        break;
                    }
                }

                if (!bHasCheck)
                {
                    checkbox.IsChecked = true;
                }

                // Grid columns are matched to rows by header text; a column with a null header
                // is skipped.
                foreach (var item in parent.DataGrid_Quote.Columns)
                {
                    // The first row whose name equals the header wins; a grid column with no
                    // matching row keeps its current visibility.
                    foreach (var ccsdb in m_obsColData)
                    {
                        if (item.Header != null && item.Header.ToString().Equals(ccsdb.Name))
                        {
                            item.Visibility = ccsdb.Check ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                    }
                }

                // SaveColumnSetting is called with false after every single toggle, not once when
                // the dialog closes.
                parent.SaveColumnSetting(false);
            }
            catch (System.Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 標頭CheckBoox是否勾選
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridHeaderCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // GetValueOrDefault turns an indeterminate (null) state into unchecked.
                bool bIsChecked = (sender as CheckBox).IsChecked.GetValueOrDefault();

                if (bIsChecked)
                {
                    foreach (var ccsdb in m_obsColData)
                    {
                        ccsdb.Check = true;
                    }

                    // This path sets every grid column, including those that have no row in the
                    // list, and unchecking hides all of them with no minimum kept.
                    foreach (var item in parent.DataGrid_Quote.Columns)
                    {
                        item.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    foreach (var ccsdb in m_obsColData)
                    {
                        ccsdb.Check = false;
                    }

                    foreach (var item in parent.DataGrid_Quote.Columns)
                    {
                        item.Visibility = Visibility.Collapsed;
                    }
                }

                parent.SaveColumnSetting(false);
            }
            catch (System.Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 重設
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Rows are marked checked first, so the list shows the all-visible state before
                // the window closes.
                foreach (var ccsdb in m_obsColData)
                {
                    ccsdb.Check = true;
                }

                // The stored default visibility and order strings are copied over the current
                // values, and the parent then re-applies its columns from them.
                var VisibleList = Func.GetAppCommonDefaultProperty("TWStockQuote_ColumnVisible", "").ToString();
                var OrderList = Func.GetAppCommonDefaultProperty("TWStockQuote_ColumnOrder", "").ToString();
                Func.SetAppCommonProperty("TWStockQuote_ColumnVisible", VisibleList, false, null);
                Func.SetAppCommonProperty("TWStockQuote_ColumnOrder", OrderList, false, null);
                parent.RestoreColumnSetting();
                // ColumnSetting_Closing turns this into a hide; the rows are rebuilt from the grid
                // the next time the window becomes visible.
                Close();
            }
            catch (System.Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 勾選漲跌變色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Flash_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The shared static flag changes at once, and the choice is also stored as "1" or
                // "0" under TWStockQuote_UpdateChangeColor.
                TWStockQuoteModule.m_bIsUpdateChangeColor = CheckBox_Flash.IsChecked.Value;
                Func.SetAppCommonProperty("TWStockQuote_UpdateChangeColor", (CheckBox_Flash.IsChecked == true ? "1" : "0"), false, null);
            }
            catch (System.Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// CallerMemberName fills strCaller with the calling method's name, so each log line names
        /// the view and the handler; the window itself is passed as the object, so the hash
        /// identifies this instance.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            TWStockQuoteModule.WriteLog("[ColumnSettingView][" + strCaller + "]" + strMsg, this, bIsException);
        }
        #endregion

        #region 變數
        /// <summary>
        /// 設定欄位-名稱
        /// </summary>
        private List<string> m_listColumnOrder = new List<string>();

        /// <summary>
        /// 設定欄位-顯示
        /// </summary>
        private List<bool> m_listColumnVisibility = new List<bool>();

        /// <summary>
        ///欄位的類別
        /// </summary>
        private ObservableCollection<ColumnSettingViewModel> m_obsColData = new ObservableCollection<ColumnSettingViewModel>();

        /// <summary>
        /// 是否為第一次載入此視窗
        /// </summary>
        private bool m_bIsFirstLoaded = true;
        #endregion
    }
}
