/*
 * Lets the user choose which columns of the owning control's grid are shown. Once the window
 * loads, it rebuilds the shared static colDatas list from the text and template columns of
 * parent.myDataGrid1 and binds that list to its own grid. The header checkbox ticks or clears
 * every row at once. Confirming calls the owner's ModifyColumnSetting before setting the dialog
 * result to true. Cancelling only sets the result to false.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using TWOrderReportHistory;

namespace TWFundQuery
{
    /// <summary>
    /// ColumnSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ColumnSettingWindow : Window
    {
        /// <summary>
        /// The owner control. Its myDataGrid1 columns are read on every load, and its
        /// ModifyColumnSetting runs when the user confirms.
        /// </summary>
        private UserControl1 parent;
        private double dbFontsize = 11;
        /// <summary>
        /// Static, so every instance binds the same collection. ReloadColumns clears it on each
        /// load, so the list always reflects the current parent columns and never the rows a
        /// previous window left behind.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        public ColumnSettingWindow(UserControl1 userControl1)
        {
            InitializeComponent();
            parent = userControl1;
            this.Icon = Application.Current.MainWindow.Icon;
            myDataGrid.ItemsSource = colDatas;
            btn_no.Click += btn_cancel_Click;
            btn_ok.Click += btn_ok_Click;
            this.Loaded += ColumnSettingWindow_Loaded;
            this.Title = Func.GetResource("TWFundQuery.ColumnSettingWindow.Title.k00", "欄位設定").ToString();
            this.DataGridCol2.Header = Func.GetResource("TWFundQuery.ColumnSettingWindow.Title.k01", "欄位").ToString();
            this.btn_ok.Content = Func.GetResource("TWFundQuery.ColumnSettingWindow.Button.k01", "確認").ToString();
            this.btn_no.Content = Func.GetResource("TWFundQuery.ColumnSettingWindow.Button.k02", "取消").ToString();
            // Font sizing applies only when the global flag is "1". Any size value other than "1",
            // "2" or "3" keeps the field default of 11.
            if (Func.GetAppGlobalPermanentData("EnableFontSize", "1", true).ToString() == "1")
            {
                string strSize = Func.GetAppGlobalPermanentData("FontSize", "2", false).ToString();
                // Example: a stored size "2" with the Medium property at "13" gives 13, which is
                // applied to the window, the column header and both buttons.
                switch (strSize)
                {
                    case "1":
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(), out dbFontsize);
                        break;
                    case "2":
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(), out dbFontsize);
                        break;
                    case "3":
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(), out dbFontsize);
                        break;
                }
                this.FontSize = dbFontsize;
                DataGridCol2.FontSize = dbFontsize;
                btn_ok.FontSize = dbFontsize;
                btn_no.FontSize = dbFontsize;
            }
        }
        private void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {

            ReloadColumns();
        }
        private void ReloadColumns()
        {

            try
            {
                // Clearing first keeps repeated loads from appending duplicate rows.
                colDatas.Clear();

                // Only DataGridTextColumn and DataGridTemplateColumn entries with a non-null
                // header become rows; any other column is skipped. The second ColumnData argument
                // mirrors the column's current visibility, and the third is passed as true in
                // every case.
                foreach (var col in parent.myDataGrid1.Columns)
                {
                    var column_ = col as DataGridTextColumn;
                    if (column_ != null && column_.Header != null)
                    {
                        if (column_.Visibility == Visibility.Visible)
                        {
                            colDatas.Add(new ColumnData(column_.Header.ToString(), true, true));
                        }
                        else
                        {
                            colDatas.Add(new ColumnData(column_.Header.ToString(), false, true));
                        }
                    }
                    else
                    {
                        var column2_ = col as DataGridTemplateColumn;
                        if (column2_ != null && column2_.Header != null)
                        {
                            if (column2_.Visibility == Visibility.Visible)
                            {
                                colDatas.Add(new ColumnData(column2_.Header.ToString(), true, true));
                            }
                            else
                            {
                                colDatas.Add(new ColumnData(column2_.Header.ToString(), false, true));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If an exception is thrown partway through, it is logged and the list keeps only
                // the rows added before it.
                Func.SystemLogger(Define.LogStatus.Fail, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Wires the custom chrome's close button and title bar. A template part that is absent is
        /// simply not hooked up.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btn_close = GetTemplateChild("PART_Close") as Button;

            if (btn_close != null)
            {
                btn_close.Click += btn_close_Click;
            }
            Border brd_title = GetTemplateChild("PART_TITLEBAR") as Border;
            if (brd_title != null)
            {
                brd_title.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // The owner applies the settings before DialogResult is set, and setting DialogResult
            // is what closes the window.
            parent?.ModifyColumnSetting();
            this.DialogResult = true;
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Sets Check on every row to match the header checkbox. This relies on sender always being
        /// a CheckBox.
        /// </summary>
        private void DataGridHeaderCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked == true)
            {
                foreach (var item in colDatas)
                {
                    item.Check = true;
                }
            }
            else
            {
                foreach (var item in colDatas)
                {
                    item.Check = false;
                }
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
