/*
 * Handles the RTD interval menu, forwards several toolbar clicks as quote-service topics, picks
 * magnetic snap targets for detached windows, and scrolls the opened-widget strip. For snapping,
 * the horizontal and vertical finders gather candidate edges from other detached windows, the
 * working areas and the window-position file, cache them in list_alignmentHeightList or
 * list_alignmentWidthList, and hand them to FindCloset. A call with needReadFile true rebuilds the
 * cache. Later calls with false read only that cache, so at least one rebuilding call must come
 * first or the result is double.MaxValue.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media.Effects;
using TCoreAPI;
using WPF.MDI;
using Path = System.Windows.Shapes.Path;
using CommonControl;
using Newtonsoft.Json.Linq;
using GarviRex;
using Microsoft.Win32;

namespace WidgetsContainer.Views
{
	public partial class WidgetsContainerControl : UserControl
	{
		#region -- RTD --

		private void menuItem_rtd_Click(object sender, RoutedEventArgs e)
		{
			// Clears all four interval items before checking the sender, so the menu acts as a
			// single-choice group.
			menuItem_rtd_disable.IsChecked = false;
			menuItem_rtd_500.IsChecked = false;
			menuItem_rtd_1000.IsChecked = false;
			menuItem_rtd_3000.IsChecked = false;

			(sender as MenuItem).IsChecked = true;

			MenuItem item = sender as MenuItem;
			string tag = item.Tag.ToString();
			string text = item.Header.ToString();

			CommonLogs.Debug(message: "[menuItem_rtd_Click] tag=" + tag);

			// Tag "0" means disabled: it sets the off style, clears rtd_status and sends 0, then
			// returns without persisting anything or showing the dialog.
			if (tag == "0")
			{
				btn_rtd.Style = this.Resources["ImageRTDStyle_off2"] as Style;
				rtd_status = false;
				SetRTDToTCore(0);
				return;
			}

			btn_rtd.Style = this.Resources["ImageRTDStyle_on2"] as Style;

			//寫入 AppGlobalPermanentData
			JObject json = new JObject();
			// Sends the raw tag string as the value, for example
			// {"Key":"RTDThrottleInterval","Value":"1000"}, as compact JSON through the
			// App_SetAppGlobalPermanentData topic.
			json["Key"] = "RTDThrottleInterval";
			json["Value"] = tag;
			GarviRex.LormeLinAPIEx quoteAPI = TCoreService.ConnectChecker.QuoteAPI;
			object rValue = null;
			quoteAPI.TopicPublish("App_SetAppGlobalPermanentData", 0, json.ToString(Newtonsoft.Json.Formatting.None), ref rValue);

			DialogWindow n = new DialogWindow(false);
			n.btn_no.Visibility = Visibility.Collapsed;
			n.Owner = Application.Current.MainWindow;
			// The message is the chosen item's header, a line break, and a localized notice that
			// falls back to the built-in default text.
			n.txtBlock1.Text = text + Environment.NewLine + I4Framework.Func.GetResource("MenuBar.RTD.Message", "变更设定后需重启 Excel 才会生效");

			// Topmost is turned off for every window while the modal dialog is open and turned
			// back on once it closes.
			Common.SetAllWindowTopmostStatus(false);
			n.ShowDialog();
			Common.SetAllWindowTopmostStatus(true);

			// If parsing fails, int.TryParse writes 0, which replaces the 500 default. A tag of
			// "1000" sends 1000, while a non-numeric tag sends 0.
			int ms = 500;
			int.TryParse(tag, out ms);
			rtd_status = true;
			SetRTDToTCore(ms);
		}

		#endregion

		/// <summary>
		/// These click handlers each publish a fixed topic with an empty payload, and do nothing
		/// while _quoteService is null.
		/// </summary>
		private void MCgo_Click(object sender, MouseButtonEventArgs e)
		{
			if (_quoteService != null)
				_quoteService.TopicPublish("App_ShowMCgo", 0, "");
		}

		private void AdjustedPriceSetting_Click(object sender, MouseButtonEventArgs e)
		{
			if (_quoteService != null)
				_quoteService.TopicPublish("App_ShowAdjustedPriceSetting", 0, "");
		}

		private void AlertTopic_Click(object sender, MouseButtonEventArgs e)
		{
			if (_quoteService != null)
				_quoteService.TopicPublish("App_AlertTopic", 0, "");
		}

		private void ChangeHot_Click(object sender, MouseButtonEventArgs e)
		{
			if (_quoteService != null)
				_quoteService.TopicPublish("App_ChangeHot", 0, "");
		}

		#region -- 回歸磁性對齊物件時，尋找最近的物件 --

		/// <summary>
		/// 磁性對齊物件尋找最近的物件
		/// </summary>
		private static double FindCloset(SortedSet<double> set, double number)
		{
			// Scans linearly. Because the comparison is a strict less-than over an ascending
			// SortedSet, a tie keeps the smaller value: for {0, 300, 600}, 320 gives 300 and 150
			// gives 0. An empty set returns double.MaxValue.
			double closetNumber = double.MaxValue;
			double diff = double.MaxValue;

			foreach (var value in set)
			{
				if (Math.Abs(number - value) < diff)
				{
					closetNumber = value;
					diff = Math.Abs(number - value);
				}
			}

			return closetNumber;
		}


		/// <summary>
		/// (WindowsLocation / SIZE)
		/// 找出上下兩端的數值
		/// </summary>
		/// <param name="needReadFile">要重讀檔案的在切換Widget的時候</param>
		private double GetDetachWindowHorizontalCloset(double number, bool needReadFile)
		{
			SortedSet<double> set = new SortedSet<double>();
			// A true flag drops the cached heights before they are rebuilt. A false flag returns
			// the nearest cached value without looking at live windows or the file.
			if (needReadFile)
				this.list_alignmentHeightList.Clear();
			else
			{
				foreach (var item in this.list_alignmentHeightList)
					set.Add(item);

				return FindCloset(set, number);
			}

			// Skips the window that hosts this control, so it never snaps to its own edges.
			var root = Window.GetWindow(this);
			foreach (var item in this.PART_MdiContainer.list_detach_window)
			{
				if (item != root)
				{
					set.Add(item.Top);
					set.Add(item.Top + item.ActualHeight);
				}
			}

			// Working-area edges are added to the set and to the cache, but live window edges go
			// only into this call's set.
			GetAllWorkingArea();
			foreach (double item in list_workingArea_v)
			{
				set.Add(item);
				if (!this.list_alignmentHeightList.Contains(item)) this.list_alignmentHeightList.Add(item);
			}

			// Any exception while reading the file ends the scan silently, for example a value
			// with fewer than two comma-separated fields. Edges collected before that point are
			// still used.
			try
			{
				if (needReadFile)
				{
					string sCurrnetHashCode;
					// This control's hash code is the key of its own entry, which the loop below
					// skips.
					int hashcode = this.GetHashCode();
					sCurrnetHashCode = hashcode.ToString();

					if (File.Exists(this.win_position_file))
					{
						string[] sections = Util.ReadSections(this.win_position_file);
						if (sections != null)
						{
							for (int i = 0; i < sections.Length; i++)
							{
								bool bPInfo = true;
								try
								{
									// Section names are process ids. A section is read only if its
									// process is still running, and a name that is not an int or a
									// process that has exited sets bPInfo to false.
									Process.GetProcessById(int.Parse(sections[i]));
								}
								catch (Exception ex)
								{
									bPInfo = false;
								}

								if (bPInfo)
								{
									string[] lines = Util.ReadKeyValuePairs(sections[i], this.win_position_file);
									if (lines != null)
									{
										for (int k = 0; k < lines.Length; k++)
										{
											if (lines[k].Split('=')[0] != sCurrnetHashCode)
											{
												// Values are comma-separated with top and bottom at
												// indexes 0 and 1. For example, "x=100,400,50,850"
												// adds 100 and 400.
												string[] strs = lines[k].Split('=')[1].Split(',');
												string s1 = strs[0];
												string s2 = strs[1];

												double top, bottom;
												if (double.TryParse(s1, out top))
												{
													set.Add(top);
													if (!this.list_alignmentHeightList.Contains(top)) this.list_alignmentHeightList.Add(top);
												}
												if (double.TryParse(s2, out bottom))
												{
													set.Add(bottom);
													if (!this.list_alignmentHeightList.Contains(bottom)) this.list_alignmentHeightList.Add(bottom);
												}
											}
										}
									}
								}
							}
						}
					}
				}
				else
				{
					foreach (var item in this.list_alignmentHeightList)
						set.Add(item);
				}
			}
			catch (Exception ex)
			{
			}

			return FindCloset(set, number);
		}

		/// <summary>
		/// (WindowsLocation / SIZE)
		/// 找出左右兩端的數值
		/// </summary>
		/// <param name="needReadFile">要重讀檔案的在切換Widget的時候</param>
		private double GetDetachWindowVerticalCloset(double number, bool needReadFile)
		{
			// Mirrors the horizontal finder, using Left and Left + ActualWidth, list_workingArea_h
			// and list_alignmentWidthList.
			SortedSet<double> set = new SortedSet<double>();
			if (needReadFile)
				this.list_alignmentWidthList.Clear();
			else
			{
				foreach (var item in this.list_alignmentWidthList)
					set.Add(item);

				return FindCloset(set, number);
			}

			var root = Window.GetWindow(this);
			foreach (var item in this.PART_MdiContainer.list_detach_window)
			{
				if (item != root)
				{
					set.Add(item.Left);
					set.Add(item.Left + item.ActualWidth);
				}
			}

			GetAllWorkingArea();
			foreach (double item in list_workingArea_h)
			{
				set.Add(item);
				if (!this.list_alignmentWidthList.Contains(item)) this.list_alignmentWidthList.Add(item);
			}

			try
			{
				if (needReadFile)
				{
					string sCurrnetHashCode;
					int hashcode = this.GetHashCode();
					sCurrnetHashCode = hashcode.ToString();

					if (File.Exists(this.win_position_file))
					{
						string[] sections = Util.ReadSections(this.win_position_file);
						if (sections != null)
						{
							for (int i = 0; i < sections.Length; i++)
							{
								bool bPInfo = true;
								try
								{
									Process.GetProcessById(int.Parse(sections[i]));
								}
								catch (Exception ex)
								{
									bPInfo = false;
								}

								if (bPInfo)
								{
									string[] lines = Util.ReadKeyValuePairs(sections[i], this.win_position_file);
									if (lines != null)
									{
										for (int k = 0; k < lines.Length; k++)
										{
											if (lines[k].Split('=')[0] != sCurrnetHashCode)
											{ 
												string[] strs = lines[k].Split('=')[1].Split(',');
												// Left and right come from indexes 2 and 3. For
												// "x=100,400,50,850" this adds 50 and 850, and a
												// value with fewer than four fields throws into the
												// outer catch.
												string s1 = strs[2];
												string s2 = strs[3];

												double left, right;
												if (double.TryParse(s1, out left))
												{
													set.Add(left);
													if (!this.list_alignmentWidthList.Contains(left)) this.list_alignmentWidthList.Add(left);
												}
												if (double.TryParse(s2, out right))
												{
													set.Add(right);
													if (!this.list_alignmentWidthList.Contains(right)) this.list_alignmentWidthList.Add(right);
												}
											}
										}
									}
								}
							}
						}
					}
				}
				else
				{
					foreach (var item in this.list_alignmentWidthList)
						set.Add(item);
				}
			}
			catch (Exception ex)
			{
			}

			return FindCloset(set, number);
		}
		#endregion

		#region -- scrollViewer_openedWidget, rpbtn_Left, rpbtn_Right --

		/// <summary>
		/// 滑鼠滾輪控制左右移動
		/// </summary>
		private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (scrollViewer_opendWidget != null)
			{
				e.Handled = true;
				// Marking the event handled stops the default vertical scrolling. A wheel-up Delta
				// of 120 lowers the horizontal offset by 120, moving the view left.
				scrollViewer_opendWidget.ScrollToHorizontalOffset(scrollViewer_opendWidget.HorizontalOffset - e.Delta);
			}
		}

		/// <summary>
		/// 向左移
		/// </summary>
		private void rpbtn_Left_Click(object sender, RoutedEventArgs e)
		{
			if (scrollViewer_opendWidget != null)
			{
				// Each click moves a fixed 100 units, and ScrollToHorizontalOffset keeps the
				// offset within the scrollable range.
				scrollViewer_opendWidget.ScrollToHorizontalOffset(scrollViewer_opendWidget.HorizontalOffset - 100);
			}
		}

		/// <summary>
		/// 向右移
		/// </summary>
		private void rpbtn_Right_Click(object sender, RoutedEventArgs e)
		{
			if (scrollViewer_opendWidget != null)
			{
				scrollViewer_opendWidget.ScrollToHorizontalOffset(scrollViewer_opendWidget.HorizontalOffset + 100);
			}
		}

		/// <summary>
		/// 偵測是否需出現左右移按鈕
		/// </summary>
		private void scrollViewer_opendWidget_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// 滾軸是否出現
			if (stackPanel_repeatBtn != null)
				stackPanel_repeatBtn.Visibility = scrollViewer_opendWidget.ComputedHorizontalScrollBarVisibility;
		}
		#endregion
	}
}
