/*
 * Shows a modal checklist of the columns of TargetQuoteControl. The constructor turns each key of
 * target_name_columnIdx_map into a row that is checked unless its width in target_columnLength_map
 * is zero. Loaded builds ColumnData1 rows from those lists, and OK/Cancel report the result
 * through DialogResult. The rows live in a static collection shared by every instance of this
 * window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace RenteTo
{
	/// <summary>
	/// ColumnSettingWindow1.xaml 的互動邏輯
	/// </summary>
	public partial class ColumnSettingWindow1 : Window
	{
		public ColumnSettingWindow1(Grid d, UserControl1 input)
		{
			InitializeComponent();

			globalUserControl = input;
			Owner = Application.Current.MainWindow;
			Icon = Application.Current.MainWindow.Icon;

			myDataGrid.ItemsSource = colDatas;

			btn_cancel.Click += btn_cancel_Click;
			btn_ok.Click += btn_ok_Click;
			Loaded += ColumnSettingWindow_Loaded;

            // Each key must also exist in target_columnLength_map; a missing key throws
            // KeyNotFoundException, which is logged and leaves the lists filled only up to that
            // key.
            try
            {
                foreach (string key in globalUserControl.TargetQuoteControl.target_name_columnIdx_map.Keys)
                {
                    list_column_order.Add(key);

                    if (globalUserControl.TargetQuoteControl.target_columnLength_map[key].Equals(new GridLength(0)))
                    {
                        list_column.Add(false);
                    }
                    else
                    {
                        list_column.Add(true);
                    }

                    // Every column is listed as enabled.
                    list_column_enable.Add(true);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
		}

		public UserControl1 globalUserControl;
		/// <summary>
		/// Static, so creating and loading a second window clears and rebuilds the rows seen by any
		/// other instance.
		/// </summary>
		public static ObservableCollection<ColumnData1> colDatas = new ObservableCollection<ColumnData1>();

		public List<string> list_column_order = new List<string>();
		public List<bool> list_column = new List<bool>();
		public List<bool> list_column_enable = new List<bool>();


		public override void OnApplyTemplate()
		{
			try
			{
				Button btnClose = GetTemplateChild("PART_Close") as Button;
				if (btnClose != null)
				{
					btnClose.Click += new RoutedEventHandler(btn_close_Click);
				}

				Border bdrTitlebar = GetTemplateChild("PART_TITLEBAR") as Border;
				if (bdrTitlebar != null)
				{
					bdrTitlebar.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		private void DataGridHeaderCheckBox_Click(object sender, RoutedEventArgs e)
		{
			if ((sender as CheckBox).IsChecked == true)
			{
				foreach (ColumnData1 item in colDatas)
				{
					item.Check = true;
				}
			}
			else
			{
				foreach (ColumnData1 item in colDatas)
				{
					item.Check = false;
				}
			}
		}

		void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.DragMove();
		}

		void btn_close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		void btn_ok_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window shown with ShowDialog and returns this value to
			// the caller.
			DialogResult = true;
		}

		void btn_cancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
		{
			ReloadColumns();
		}

		void ReloadColumns()
		{
			try
			{
				colDatas.Clear();

				for (int i = 0; i < list_column_order.Count; i++)
				{
					string name = list_column_order[i];
					bool check = (bool)list_column[i];
					bool enable = (bool)list_column_enable[i];

					colDatas.Add(new ColumnData1(name, check, enable));
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// If no row is checked after the click, the clicked box is set back to checked, so at
		/// least one column stays selected.
		/// </summary>
		private void CheckBox_Click(object sender, RoutedEventArgs e)
		{
			CheckBox cb = sender as CheckBox;

			bool flag = false;
			foreach (ColumnData1 item in colDatas)
			{
				if (item.Check)
				{
					flag = true;
					break;
				}
			}

			if (flag == false)
			{
				cb.IsChecked = true;
				return;
			}
		}

	}
}
