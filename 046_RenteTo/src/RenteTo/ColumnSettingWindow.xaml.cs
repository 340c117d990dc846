/*
 * Shows a window that lists the columns of a parent quote control's call grid, with each column's
 * visibility in the call and put grids, and passes user changes on as events through
 * Func.SendMessage. reset reads the call grid's columns into four parallel lists, matching each
 * column by header against the put grid. On non-SSE quotes it skips the column indexes listed in
 * the ExcludeColumn property. ReloadColumns turns those lists into ColumnData rows bound to
 * myDataGrid. Closing is cancelled and the window is hidden, so one instance is reused and reset
 * runs again each time it becomes visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using I4Framework;

namespace RenteTo
{
	/// <summary>
	/// ColumnSettingWindow.xaml 的互動邏輯
	/// </summary>
	public partial class ColumnSettingWindow : Window
	{
		TQuote parent;
		public ColumnSettingWindow(TQuote p, UserControl1 input)
		{
			InitializeComponent();

            // Both fields must be set before the reset call at the end of the constructor, because
            // reset reads globalUserControl.mCommon.IsSSE and the parent's grids.
            globalUserControl = input;
            parent = p;
			Owner = Application.Current.MainWindow;
			Icon = Application.Current.MainWindow.Icon;

			// The grid stays bound to this one collection instance; ReloadColumns clears and
			// refills it in place, so the binding never has to be reset.
			myDataGrid.ItemsSource = colDatas;

			checkbox_sync.Click += checkbox_sync_Click;
			checkbox_symmetry.Click += checkbox_symmetry_Click;
			checkbox_hidebar.Click += checkbox_hidebar_Click;
			checkbox_changecolor.Click += checkbox_changecolor_Click;

            radio_sort1.Click += radio_sort_Click;
            radio_sort2.Click += radio_sort_Click;

			int_fontsize.ValueChanged += int_fontsize_ValueChanged;

			Loaded += ColumnSettingWindow_Loaded;
			IsVisibleChanged += ColumnSettingWindow_IsVisibleChanged;
			Closing += ColumnSettingWindow_Closing;

			// This only fills the lists; rows are built later, when the visibility handler calls
			// ReloadColumns.
			reset();
		}

		public UserControl1 globalUserControl;
		public ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();

		/// <summary>
		/// ReloadColumns reads these four lists at the same index, so they must stay the same
		/// length. That holds only when each kept call column has a put column with an identical
		/// header, since list_column2 gets an entry only on a match.
		/// </summary>
		public List<string> list_column_order = new List<string>();
		public List<string> list_column_path = new List<string>();
		public List<bool> list_column1 = new List<bool>();
		public List<bool> list_column2 = new List<bool>();

		private bool firstLoad = true;


        private void reset()
        {
            // The property is a comma-separated list of call-grid column indexes; "0,3" excludes
            // columns 0 and 3, and the default "-1" matches no index. int.Parse throws on a
            // non-numeric part, and reset has no try block, so the exception reaches its caller.
            string c = Func.GetAppCommonProperty("ExcludeColumn", "-1").ToString();
            List<int> cl = new List<int>();
            string[] part = c.Split(',');
			if (globalUserControl.mCommon.IsSSE == false)
            {
                for (int i = 0; i < part.Length; i++)
                {
                    cl.Add(int.Parse(part[i]));
                }
                myDataGrid.Columns[0].Header = Func.GetResource("RenteTo.k0112", "净仓").ToString();
                myDataGrid.Columns[1].Header = Func.GetResource("RenteTo.k0113", "净仓").ToString();
            }
            else
            {
	            // On SSE quotes cl stays empty, so no column is excluded and only the two headers
	            // change.
	            myDataGrid.Columns[0].Header = Func.GetResource("RenteTo.k0122", "认购期权").ToString();
	            myDataGrid.Columns[1].Header = Func.GetResource("RenteTo.k0123", "认沽期权").ToString();
            }

            if (parent != null)
            {
                list_column_path.Clear();
                list_column_order.Clear();
                list_column1.Clear();
                list_column2.Clear();
                // The foreach casts each column to DataGridTextColumn, so a column of another type
                // throws InvalidCastException here.
                foreach (DataGridTextColumn item in parent.dataGrid_Call.Columns)
                {
                    // The index is the column's position in the Columns collection, which is what
                    // the ExcludeColumn numbers refer to.
                    if (cl.Contains(parent.dataGrid_Call.Columns.IndexOf(item))) continue;

                    list_column_order.Add(item.Header.ToString());
                    // The binding path is kept so that each ColumnData row can identify its bound
                    // field; a non-Binding binding makes the as-cast null and throws.
                    string p = ((item.Binding as System.Windows.Data.Binding).Path).Path;
                    list_column_path.Add(p);
                    if (item.Visibility == Visibility.Visible)
                    {
                        list_column1.Add(true);
                    }
                    else
                    {
                        list_column1.Add(false);
                    }

                    foreach (DataGridTextColumn column in parent.dataGrid_Put.Columns)
                    {
                        // Headers are compared as text, and the first put column with the same
                        // header decides list_column2's entry.
                        if (column.Header.ToString().Equals(item.Header.ToString()))
                        {
                            if (column.Visibility == Visibility.Visible)
                            {
                                list_column2.Add(true);
                            }
                            else
                            {
                                list_column2.Add(false);
                            }
                            break;
                        }
                    }
                }
            }
        }

		void checkbox_changecolor_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (checkbox_changecolor.IsChecked == true)
				{
					globalUserControl.mCommon.UpdateChangeColor = "1";
				}
				else
				{
					globalUserControl.mCommon.UpdateChangeColor = "0";
				}

				// Stores "1" when checked and "0" when unchecked under TQuoteUpdateChangeColor, so
				// the choice survives a restart.
				Func.SetAppCommonProperty("TQuoteUpdateChangeColor", globalUserControl.mCommon.UpdateChangeColor);
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		void checkbox_hidebar_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The mapping is inverted: a checked "hide" box stores "0", and the two branches
				// send different events, one to clear bar values and one carrying the bar-value
				// property name.
				if (checkbox_hidebar.IsChecked == true)
				{
					globalUserControl.mCommon.BarValueShowHide = "0";
					Func.SendMessage(this, Define.MessageType.EVENT, this, "OptionTrader_ClearBarValue");
				}
				else
				{
					globalUserControl.mCommon.BarValueShowHide = "1";
					Func.SendMessage(this, Define.MessageType.EVENT, globalUserControl.mCommon.BarValuePropertyName, "OptionTrader_ChangeBarValue");
				}

				Func.SetAppCommonProperty("TQuoteBarValueShowHide", globalUserControl.mCommon.BarValueShowHide);
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		void checkbox_symmetry_Click(object sender, RoutedEventArgs e)
		{
			Func.SendMessage(this, Define.MessageType.EVENT, null, "OptionTrader_ChangeColumnShowHide");
		}

		void ColumnSettingWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			try
			{
				// The handler fires on both show and hide; only the transition to visible does any
				// work.
				if (Visibility == Visibility.Visible)
				{
					// Centres on the main window; with main Left 100 and Width 1000 and this Width
					// 400, Left = 100 + 500 - 200 = 400.
					Left = Application.Current.MainWindow.Left + Application.Current.MainWindow.Width / 2 - Width / 2;
					Top = Application.Current.MainWindow.Top + Application.Current.MainWindow.Height / 2 - Height / 2;

                    // Rereading the grids on every show keeps the lists in step with columns
                    // changed elsewhere.
                    reset();


					if (firstLoad)
					{
						ReloadColumns();
                        int_fontsize.Value = globalUserControl.TQuoteControl.fontsize;
                        // Flags are stored as "1"/"0" strings; any value other than "1" counts as
                        // off.
                        checkbox_sync.IsChecked = (parent.ColumnSync.Equals("1")) ? true : false;
                        checkbox_symmetry.IsChecked = (parent.ColumnSymmetry.Equals("1")) ? true : false;
                        // Inverted, as in checkbox_hidebar_Click: a stored "1" leaves the hide box
                        // unchecked.
                        checkbox_hidebar.IsChecked = (globalUserControl.mCommon.BarValueShowHide.Equals("1")) ? false : true;
                        checkbox_changecolor.IsChecked = (globalUserControl.mCommon.UpdateChangeColor.Equals("1")) ? true : false;

                        // Symmetry is disabled whenever sync is off, matching the off branch of
                        // checkbox_sync_Click.
                        if (checkbox_sync.IsChecked == false)
                        {
                            checkbox_symmetry.IsChecked = false;
                            checkbox_symmetry.IsEnabled = false;
                        }
                        
                        // A value other than "1" or "2" leaves both radio buttons unchanged.
                        string _sorttype = Func.GetAppCommonProperty("StrikePriceSortType", "1").ToString();

                        if (_sorttype.Equals("1"))
                        {
                            radio_sort1.IsChecked = true;
                        }
                        else if (_sorttype.Equals("2"))
                        {
                            radio_sort2.IsChecked = true;
                        }
                    }
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Cancelling the close and hiding instead keeps the instance, its lists and its rows
		/// alive; btn_close_Click and btn_reset_Click therefore only hide the window.
		/// </summary>
		void ColumnSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Hide();
			e.Cancel = true;
		}

		void int_fontsize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			Func.SendMessage(this, Define.MessageType.EVENT, null, "OptionTrader_ChangeFontSize");
		}

		/// <summary>
		/// Both radio buttons share this handler and send "1" or "2", the same values read from
		/// StrikePriceSortType when the window is shown.
		/// </summary>
		void radio_sort_Click(object sender, RoutedEventArgs e)
		{
			try
			{
                if (radio_sort1.IsChecked == true)
                {
                    Func.SendMessage(this, Define.MessageType.EVENT, "1", "OptionTrader_ChangeStrikePriceSort");
                }
                else if (radio_sort2.IsChecked == true)
                {
                    Func.SendMessage(this, Define.MessageType.EVENT, "2", "OptionTrader_ChangeStrikePriceSort");
                }
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		void checkbox_sync_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// When sync is turned on, any row visible in either grid becomes visible in both,
				// so Call=false, Put=true becomes true/true; rows hidden in both stay hidden.
				if (checkbox_sync.IsChecked == true)
				{
					checkbox_symmetry.IsEnabled = true;
					foreach (ColumnData item in colDatas)
					{
						if (item.Call)
						{
							item.Put = true;
						}
						else if (item.Put)
						{
							item.Call = true;
						}
					}

					globalUserControl.TQuoteControl.ColumnSync = "1";
				}
				else
				{
					checkbox_symmetry.IsChecked = false;
					checkbox_symmetry.IsEnabled = false;
					globalUserControl.TQuoteControl.ColumnSync = "0";
				}
				
				Func.SendMessage(this, Define.MessageType.EVENT, null, "OptionTrader_ChangeColumnShowHide");
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// Any exception, such as an index past the end of a shorter list, is logged and leaves
		/// only the rows added so far.
		/// </summary>
		void ReloadColumns()
		{
			try
			{
                colDatas.Clear();

				for (int i = 0; i < list_column_order.Count; i++)
				{
					string name = list_column_order[i];
					bool call   = (bool)list_column1[i];
					bool put    = (bool)list_column2[i];
                    string path = list_column_path[i];

					colDatas.Add(new ColumnData(name, call, put, path, globalUserControl));
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		private void CheckBoxCall_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				CheckBox cb = sender as CheckBox;
				

				// The scan counts any row with Call set. If none is left, the clicked box is set
				// back to checked, so the last visible call column can't be hidden.
				bool flag = false;
				foreach (ColumnData item in colDatas)
				{
					if (item.Call)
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


				// Tag carries the column name. The two columns named by resources k0201 and k0202
				// are forced back to checked and return without any event being sent.
				string tag = (sender as CheckBox).Tag.ToString();
				if (tag.Equals(Func.GetResource("RenteTo.k0201", "買價").ToString()) || tag.Equals(Func.GetResource("RenteTo.k0202", "賣價").ToString()))
				{
					cb.IsChecked = true;
					return;
				}

				// With sync on, the new call state is copied to the Put flag of the row with the
				// same name, so unchecking a call column also hides it in the put grid.
				if (checkbox_sync.IsChecked == true)
				{
					CheckBox checkBox = sender as CheckBox;
					string columnName = checkBox.Tag.ToString();
					foreach (ColumnData item in colDatas)
					{
						if (item.Name.Equals(columnName))
						{
							item.Put = (bool)checkBox.IsChecked;
							break;
						}
					}
				}

				Func.SendMessage(this, Define.MessageType.EVENT, null, "OptionTrader_ChangeColumnShowHide");
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Mirror of CheckBoxCall_Click with Call and Put swapped: it keeps at least one put
		/// column, keeps the two fixed columns, and copies the put state onto Call when sync is on.
		/// </summary>
		private void CheckBoxPut_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				CheckBox cb = sender as CheckBox;
				

				bool flag = false;
				foreach (ColumnData item in colDatas)
				{
					if (item.Put)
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


				string tag = (sender as CheckBox).Tag.ToString();
				if (tag.Equals(Func.GetResource("RenteTo.k0201", "買價").ToString()) || tag.Equals(Func.GetResource("RenteTo.k0202", "賣價").ToString()))
				{
					cb.IsChecked = true;
					return;
				}

				if (checkbox_sync.IsChecked == true)
				{
					CheckBox checkBox = sender as CheckBox;
					string columnName = checkBox.Tag.ToString();
					foreach (ColumnData item in colDatas)
					{
						if (item.Name.Equals(columnName))
						{
							item.Call = (bool)checkBox.IsChecked;
							break;
						}
					}
				}

				Func.SendMessage(this, Define.MessageType.EVENT, null, "OptionTrader_ChangeColumnShowHide");
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Hooks the templated close button and title bar only if the template provides PART_Close
		/// and PART_TITLEBAR; the title bar then drags the window through DragMove.
		/// </summary>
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

		void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.DragMove();
		}

		void btn_close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Applies the same visible-in-either-means-both rule as turning sync on, and sets
		/// ColumnSync to "1" without changing checkbox_sync. It then sends the reset event and
		/// hides the window through the Closing handler.
		/// </summary>
		void btn_reset_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				checkbox_symmetry.IsEnabled = true;
				foreach (ColumnData item in colDatas)
				{
					if (item.Call)
					{
						item.Put = true;
					}
					else if (item.Put)
					{
						item.Call = true;
					}
				}

				globalUserControl.TQuoteControl.ColumnSync = "1";


				Func.SendMessage(this, Define.MessageType.EVENT, null, "OptionTrader_ResetToDefault");

				Close();
			}
			catch (Exception ex)
			{
				Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}
		
	}
}
