/*
 * Lets the user choose which columns of the parent UserControl1's myDataGrid are shown. On load it
 * rebuilds the static colDatas list from the parent grid's columns, and the dialog's grid edits
 * that list. OK calls the parent's ModifyColumnSetting and closes with true, while Cancel closes
 * with false. Because colDatas is public and static, the edited entries stay reachable after this
 * window closes and are shared by every instance.
 */
using I4Framework;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TWOptionCompositeOffset
{
    /// <summary>
    /// ColumnSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ColumnSettingWindow : Window
    {
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        private UserControl1 parent;

        public ColumnSettingWindow(UserControl1 p)
        {
            this.InitializeComponent();
            this.parent = p;
            // Insert code required on object creation below this point.
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;
            this.myDataGrid.ItemsSource = colDatas;

            this.btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
            this.btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            this.Loaded += new RoutedEventHandler(ColumnSettingWindow_Loaded);
        }

        void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ReloadColumns();
        }

        /// <summary>
        /// Collapsed columns are left out entirely, and template columns without a header are
        /// skipped. Visible columns are added checked and Hidden ones unchecked, so the list
        /// mirrors the current grid state.
        /// </summary>
        private void ReloadColumns()
        {
            // Any exception, such as a text column whose Header is null, is logged through
            // UserControl1.WriteLog and leaves colDatas holding only the entries added before it.
            try
            {
                // Cleared first so that reopening the window, which shares the static list, does
                // not duplicate entries.
                colDatas.Clear();
                foreach (var col in parent.myDataGrid.Columns)
                {
                    if (col is DataGridTextColumn)
                    {
                        DataGridTextColumn col1 = col as DataGridTextColumn;

                        if ((col1).Visibility == Visibility.Visible)
                        {
                            colDatas.Add(new ColumnData(col1.Header.ToString(), true, true));
                        }
                        else if (col1.Visibility == Visibility.Hidden)
                        {
                            colDatas.Add(new ColumnData(col1.Header.ToString(), false, true));
                        }
                    }
                    else if (col is DataGridTemplateColumn)
                    {
                        DataGridTemplateColumn col2 = col as DataGridTemplateColumn;
                        if (col2.Header != null)
                        {
                            if ((col2).Visibility == Visibility.Visible)
                            {
                                colDatas.Add(new ColumnData(col2.Header.ToString(), true, true));
                            }
                            else if (col2.Visibility == Visibility.Hidden)
                            {
                                colDatas.Add(new ColumnData(col2.Header.ToString(), false, true));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UserControl1.WriteLog(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            if (parent != null)
                parent.ModifyColumnSetting();
            // ModifyColumnSetting runs before DialogResult is set, so it runs while this window is
            // still open and colDatas still holds the user's edits.
            this.DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

		public override void OnApplyTemplate()
		{
			Button btnClose = this.GetTemplateChild("PART_Close") as Button;
			if (btnClose != null)
			{
				btnClose.Click += new RoutedEventHandler(btn_close_Click);
			}

			Border titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
			if (titlebar != null)
			{
				titlebar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
			}
		}

		private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}
		private void btn_close_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

        private void DataGridHeaderCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The header check box copies its own state to every entry. An unchecked or
            // indeterminate (null) state clears them all.
            bool? IsCheck = (sender as CheckBox).IsChecked;
            if (IsCheck == true)
            {
                foreach (var colData in colDatas)
                {
                    colData.Check = true;
                }
            }
            else
            {
                foreach (var colData in colDatas)
                {
                    colData.Check = false;
                }
            }
        }
    }
}
