/*
 * Runs a dialog that is hidden rather than closed, listing the quote grid's headed columns in
 * on-screen order with a visibility check box for each, and applies every change straight to the
 * parent window's grid. Each time the window becomes visible, it is centred on the parent, the
 * header and visibility lists are rebuilt from the grid columns by display index, and the row view
 * models are regenerated from those lists. Row and header check-box clicks set column visibility
 * by matching header text, then ask the parent to save its column setting. The reset button copies
 * the default column properties over the current ones and has the parent restore them. A separate
 * check box toggles and persists the shared update-colour flag.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using TWStockSpread.ViewModels;

namespace TWStockSpread.Views
{
    /// <summary>
    /// ColumnSettingView.xaml 的互動邏輯
    /// </summary>
    public partial class ColumnSettingView : Window
    {
        /// <summary>
        /// Owning view. Its DataGrid_Quote columns are both the source of the rows and the target
        /// of every visibility change.
        /// </summary>
        public TWStockSpreadView parent;//父視窗

        /// <summary>
        /// Header text per display slot; an empty string marks a slot with no listable column.
        /// </summary>
        private List<string> m_listColumnOrder = new List<string>();
        /// <summary>
        /// Visibility per display slot, kept in step with m_listColumnOrder by index.
        /// </summary>
        private List<bool> m_listColumnVisibility = new List<bool>();
        /// <summary>
        /// Row source bound to DataGrid_ColumnSetting in the constructor. It is cleared and
        /// refilled rather than replaced, so the grid keeps showing this same instance.
        /// </summary>
        private ObservableCollection<ColumnSettingViewModel> m_obsColData = new ObservableCollection<ColumnSettingViewModel>();
        /// <summary>
        /// Cleared after the first show. The window is hidden instead of closed, so this
        /// flag survives between openings.
        /// </summary>
        private bool m_bIsFirstLoaded = true;

        public ColumnSettingView(TWStockSpreadView view)
        {
            InitializeComponent();

            parent = view;

            // Reuses the main window's icon, so Application.Current.MainWindow must already exist
            // when this dialog is built.
            Icon = Application.Current.MainWindow.Icon;

            // Visibility changes drive the reload, and Closing is turned into a hide, so one
            // instance serves every opening.
            IsVisibleChanged += ColumnSetting_IsVisibleChanged;
            Closing += ColumnSetting_Closing;

            DataGrid_ColumnSetting.ItemsSource = m_obsColData;

            // The flash check box starts from the shared module flag, which is read only here,
            // once per instance.
            CheckBox_Flash.IsChecked = TWStockSpreadModule.m_bIsUpdateChangeColor;
        }

        /// <summary>
        /// XAML讀出後執行
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                // The template's close button and title bar are looked up by part name and wired
                // only if present, giving the window its close and drag behaviour.
                Button Close = this.GetTemplateChild("PART_Close") as Button;
                if (Close != null)
                {
                    Close.Click += new RoutedEventHandler(Button_Close_Click);
                }

                Border Topbar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (Topbar != null)
                {
                    Topbar.MouseLeftButtonDown += new MouseButtonEventHandler(Border_Move_MouseLeftButtonDown);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 關閉
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Raises Closing, which hides the window and cancels the close.
                Close();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 拖曳
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_Move_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove requires the left mouse button to be down, which this
                // MouseLeftButtonDown handler ensures.
                DragMove();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 初始化預設值
        /// </summary>
        private void Initial()
        {
            try
            {
                // Both lists are resized to exactly one entry per grid column, so every
                // DisplayIndex used by Reset is a valid index.
                m_listColumnOrder.Clear();
                m_listColumnVisibility.Clear();

                for (int i = 0; i < parent.DataGrid_Quote.Columns.Count; i++)
                {
                    m_listColumnOrder.Add("");
                    m_listColumnVisibility.Add(true);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 復原
        /// </summary>
        private void Reset()
        {
            try
            {
                Initial();

                if (parent != null)
                {
                    // Each text or template column with header text is written into the slot equal
                    // to its DisplayIndex, so the lists follow what the user sees. Example: a
                    // column moved to display position 0 lands in slot 0 even if it is third in
                    // Columns. Other column kinds leave their slot empty.
                    foreach (DataGridColumn column in parent.DataGrid_Quote.Columns)
                    {
                        if (column is DataGridTemplateColumn || column is DataGridTextColumn)
                        {
                            int nIndex = column.DisplayIndex;
                            if (column.Header != null && !string.IsNullOrEmpty(column.Header.ToString()) && !column.Header.ToString().Equals(""))
                            {
                                m_listColumnOrder[nIndex] = column.Header.ToString();
                                m_listColumnVisibility[nIndex] = (column.Visibility == System.Windows.Visibility.Visible) ? true : false;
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

        /// <summary>
        /// 重繪欄位內容
        /// </summary>
        private void ReloadColumn()
        {
            try
            {
                // Rows are rebuilt in slot order, and empty slots are skipped; a slot beyond the
                // end of the visibility list is shown unchecked.
                m_obsColData.Clear();

                for (int i = 0; i < m_listColumnOrder.Count; i++)
                {
                    string strHeader = m_listColumnOrder[i];
                    bool bIsVisible = false;
                    if (m_listColumnVisibility.Count - 1 >= i)
                        bIsVisible = m_listColumnVisibility[i];

                    if (!string.IsNullOrEmpty(strHeader))
                    {
                        // Each row also receives the parent's current system font size.
                        m_obsColData.Add(new ColumnSettingViewModel(strHeader, bIsVisible, parent.ViewModel.SystemFontSize));
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 視窗開啟
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // IsVisibleChanged also fires on hide, so work is done only when the window has
                // become visible.
                if (this.Visibility == Visibility.Visible)
                {
                    //restore columnsetting
                    Window win = Window.GetWindow(parent);

                    // Centres over the parent unless the parent is maximized. Example: parent Left
                    // 100, Width 800 and this Width 300 give Left 100 + 400 - 150 = 350.
                    if (win.WindowState == WindowState.Maximized)
                    {
                        TCoreAPI.Util.ShowWindowInCurrentScreen(this);
                    }
                    else
                    {
                        Left = win.Left + win.Width / 2 - this.Width / 2;
                        Top = win.Top + win.Height / 2 - this.Height / 2;
                    }

                    // The lists are refreshed and the rows are rebuilt on every show.
                    Reset();

                    if (m_bIsFirstLoaded)
                    {
                        m_bIsFirstLoaded = false;
                    }
                    ReloadColumn();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 視窗關閉
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColumnSetting_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                this.Hide();
                // Cancelling after Hide keeps this instance alive, so its fields and rows survive
                // for the next Show.
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 勾選/撤銷的checkbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = sender as CheckBox;

                // If no row is checked after this click, the clicked box is checked again, so at
                // least one column stays marked visible.
                bool bCheck = false;
                foreach (ColumnSettingViewModel item in m_obsColData)
                {
                    if (item.Check)
                    {
                        bCheck = true;
                        break;
                    }
                }

                //不能全部都沒有勾選
                if (!bCheck)
                    checkBox.IsChecked = true;

                // Columns are matched to rows by header text, and the first matching row decides
                // Visible or Collapsed; columns with no matching row are left untouched. The
                // layout is saved after every click.
                foreach (DataGridColumn column in parent.DataGrid_Quote.Columns)
                {
                    foreach (ColumnSettingViewModel item in m_obsColData)
                    {
                        if (column.Header != null && column.Header.ToString().Equals(item.Name))
                        {
                            column.Visibility = (item.Check) ? Visibility.Visible : Visibility.Collapsed;
                            break;
                        }
                    }
                }

                //save columnsetting
                parent.SaveColumnSetting(false);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// datagrid的header全選/全不選
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridHeaderCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = sender as CheckBox;

                // An indeterminate state counts as unchecked. Unlike the row handler, this sets
                // every grid column, including ones with no row in the list, and does not keep at
                // least one column visible.
                if (checkBox.IsChecked == true)
                {
                    foreach (ColumnSettingViewModel items in m_obsColData)
                    {
                        items.Check = true;
                    }

                    foreach (DataGridColumn column in parent.DataGrid_Quote.Columns)
                    {
                        column.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    foreach (ColumnSettingViewModel items in m_obsColData)
                    {
                        items.Check = false;
                    }

                    foreach (DataGridColumn column in parent.DataGrid_Quote.Columns)
                    {
                        column.Visibility = Visibility.Collapsed;
                    }
                }

                //save columnsetting
                parent.SaveColumnSetting(false);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 復原預設值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // All rows are re-checked first, and the stored default visibility and order
                // strings overwrite the current properties before parent.RestoreColumnSetting
                // runs. Close then only hides the dialog.
                foreach (ColumnSettingViewModel items in m_obsColData)
                {
                    items.Check = true;
                }

                string strColumnVisible = Func.GetAppCommonDefaultProperty("TWStockSpread_ColumnVisible", "").ToString();
                string strColumnOrder = Func.GetAppCommonDefaultProperty("TWStockSpread_ColumnOrder", "").ToString();

                Func.SetAppCommonProperty("TWStockSpread_ColumnVisible", strColumnVisible);
                Func.SetAppCommonProperty("TWStockSpread_ColumnOrder", strColumnOrder);

                parent.RestoreColumnSetting();
                Close();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 更新於價差變色開關按鈕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Flash_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Updates the flag shared through TWStockSpreadModule and persists it as 1 or 0.
                TWStockSpreadModule.m_bIsUpdateChangeColor = CheckBox_Flash.IsChecked.Value;

                Func.SetAppCommonProperty("TWStockSpread_UpdateChangeColor", (CheckBox_Flash.IsChecked == true) ? "1" : "0");
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        #region Functin

        /// <summary>
        /// Prefixes the view name and, through CallerMemberName, the calling method's name, then
        /// logs with this window as the source object.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            TWStockSpreadModule.WriteLog(string.Format("[ColumnSettingView][{0}]{1}", strCaller, strMsg), this, bIsException);
        }


        #endregion
    }
}
