/*
 * Shows trade reports that have a filled quantity in a grid inside a docked layout panel, fed by a
 * trade API client created on a background thread. A report reset reads every report and builds
 * display rows directly. Each live execution event becomes a row that waits in a queue until a
 * one-shot 100 ms timer merges it into a dictionary keyed by ReportID and inserts it at the top.
 * An unfiltered list feeds the bound collection through the group dropdown, and a map of raw
 * reports lets an expanded row fetch its individual fills on a worker thread. Host layout messages
 * decide when updating runs and when data is dropped and reloaded, while column visibility, order
 * and freezing are saved to and restored from settings.
 */
using I4Framework;
using static I4Framework.Define;
using I4Framework.Utilities;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using TCTradeWrapperAPILib;
using TWOrderReportHistory;
using Image = System.Windows.Controls.Image;
using Timer = System.Timers.Timer;

namespace TWDealReport
{
	/// <summary>
	/// UserControl1.xaml 的互動邏輯
	/// </summary>
	public partial class UserControl1 : UserControl
	{
		#region --- 變數宣告 ---
		/// <summary>
		/// Dropdown groups; the integer values are what the "name:value" group setting maps each
		/// item name to, and the filters compare a symbol against ".TWF." to sort rows into the
		/// domestic or foreign group.
		/// </summary>
		public enum GrpAvailable
		{
			GRP_ALL = 0, //全部
			GRP_TWF = 1, //國內
			GRP_NOT_TWF = 2, //國外
		};

		/// <summary>
		/// False until the first Loaded, which restores columns and starts the timer; later Loaded
		/// events take the re-register and resume path instead.
		/// </summary>
		private bool bIsload = false;
		/// <summary>
		/// Used as a set of layout names the host currently reports as visible (key and value are
		/// the same name); updating continues only while this panel's own layout name is in it.
		/// </summary>
		private Dictionary<string, string> dictVisibleLayout = new Dictionary<string, string>();
		/// <summary>
		/// Display rows keyed by ReportID, so a later report for the same ID updates the existing
		/// row in place instead of adding a second one; guarded by reportDataLock.
		/// </summary>
		private Dictionary<string, ReportData> dict_reportData; // Dictionary: ReportData
		/// <summary>
		/// ReportID to a separately read raw report, kept only for reports with a filled quantity;
		/// expanding a row looks up its fill count and fill IDs here.
		/// </summary>
		private Dictionary<string, RPTExecutionReport> reportMap;
		/// <summary>
		/// Every row regardless of the dropdown group; reportDatas is rebuilt from a snapshot of it
		/// whenever the filter is applied.
		/// </summary>
		private List<ReportData> list_all_report;
		/// <summary>
		/// The filtered collection bound to myDataGrid; it is changed only through dispatcher
		/// calls, not from the API threads.
		/// </summary>
		private ObservableCollection<ReportData> reportDatas;
		private CTCTradeAPIEx TradeAPI;
		private bool bTradeAPIconnect = false;
		/// <summary>
		/// One-shot timer (AutoReset false) whose Elapsed runs UpdateDealReport on a pool thread;
		/// every path that wants more updates must call Start again.
		/// </summary>
		private Timer timerUpdateDealReport;
		/// <summary>
		/// Set while UpdateDealReport drains the buffer, so a second tick arriving during a drain
		/// skips the work.
		/// </summary>
		private bool bUpdateDealReport = false;
		/// <summary>
		/// Rows built from live execution events wait here until UpdateDealReport merges them;
		/// Widget_Visible replaces it and a report reset empties it.
		/// </summary>
		private ConcurrentQueue<ReportData> listReportDataBuffer;
		/// <summary>
		/// Name of the layout that holds this panel; all visibility and popup messages are matched
		/// against it, and an empty name means it is not yet known.
		/// </summary>
		private string m_sMyLayoutName = "";
		/// <summary>
		/// True between Loaded and Unloaded; visibility messages and timer restarts are ignored
		/// while false.
		/// </summary>
		private bool isLoaded2 = false;
		private bool IsPopup = false;
		private bool IsDockLayoutChanging = false;
		/// <summary>
		/// Set to 1 when the panel is unloaded during a layout change, so the next Loaded does not
		/// restart the timer that was left running; Loaded resets it to 0.
		/// </summary>
		private int m_nDockLayoutChanging = 0;
		/// <summary>
		/// Default group setting in "name:value;name:value" form, replaced by the app setting in
		/// the constructor.
		/// </summary>
		private string m_strGrpAvailable = "全部:0;國內:1;國外:2";//視窗左上方下拉可用的項目
		private Dictionary<string, int> dict_GrpAvailable = new Dictionary<string, int>();//下拉選單項目名稱對應的值
		/// <summary>
		/// Default list of dropdown item names separated by ';'; an item with no entry in
		/// dict_GrpAvailable filters as GRP_ALL.
		/// </summary>
		private string m_strGrpCanUse = "全部;國內;國外";
		private string[] ary_GrpCanUse = new string[0];
		/// <summary>
		/// Display index of the column last right-clicked, or -1; the freeze menu item freezes
		/// every column up to and including it.
		/// </summary>
		private int frozenColumnIndex = -1;
		/// <summary>
		/// Holds "Visible"/"InVisible" requests for this panel's own layout; doStatus acts only on
		/// the last one queued.
		/// </summary>
		private ConcurrentQueue<string> WidgetVisibleStatusQueue = new ConcurrentQueue<string>();
		/// <summary>
		/// Whether data is currently loaded for a visible layout; doStatus uses it to ignore a
		/// request that matches the current state.
		/// </summary>
		private bool m_bVisibleStatus = true;
		/// <summary>
		/// True once Loaded has finished; doStatus resumes widget_VisibleStatus and returns while
		/// it is false.
		/// </summary>
		private bool m_bIsLoadedOver = false;
		/// <summary>
		/// Row under the last left-button press, used to toggle and refresh row details.
		/// </summary>
		private DataGridRow rowobj;
		private ListCollectionView m_listCollectionView;
		/// <summary>
		/// Header of the column last sorted and the number of clicks on it; the third click in a
		/// row clears the sort.
		/// </summary>
		private string m_strSortHeader;
		private int m_intSortCount;
		/// <summary>
		/// Guards dict_reportData and list_all_report, which the API thread, the timer thread and
		/// the UI thread all touch.
		/// </summary>
		private readonly object reportDataLock = new object();

        private Widget_VisibleStatus widget_VisibleStatus;

        #endregion --- 變數宣告 ---

        #region --- 建構StartUp ---
        /// <summary>
        /// Reads the group and font settings, builds the context menu, hooks grid events and
        /// prepares the timer; the trade API is created on a separate thread so the constructor
        /// does not wait for the connection.
        /// </summary>
        public UserControl1()
		{
			InitializeComponent();

			//載入及卸載事件
			this.Loaded += new RoutedEventHandler(this.UserControl1_Loaded);
			this.Unloaded += new RoutedEventHandler(UserControl1_Unloaded);
			this.RegisterLayoutMessages();

			#region --- 左上角下拉顯示項目 ---
			// Parses the group setting: with the default "全部:0;國內:1;國外:2" the dictionary gets
			// three entries. An entry without ':', with an empty name or with a non-integer value
			// is skipped, and a repeated name keeps its last value.
			m_strGrpAvailable = Func.GetAppCommonDefaultProperty("TWOrderReport_AvailableGroupSetting", m_strGrpAvailable).ToString();
			string[] strOptionList = m_strGrpAvailable.Split(';');
			foreach (string strOption in strOptionList)
			{
				string[] strOptionInfo = strOption.Split(':');
				if (strOptionInfo.Length > 1 && strOptionInfo[0].Length > 0)
				{
					int nOptionValue = -1;
					if (int.TryParse(strOptionInfo[1], out nOptionValue))
					{
						dict_GrpAvailable[strOptionInfo[0]] = nOptionValue;
					}
				}
			}
			// The dropdown shows only the names listed here, in order, with empty names skipped;
			// the first one becomes the initial selection.
			m_strGrpCanUse = Func.GetAppCommonDefaultProperty("TWOrderReport_CanUseGroupSetting", m_strGrpCanUse).ToString();
			ary_GrpCanUse = m_strGrpCanUse.Split(';');
			for (int i = 0; i < ary_GrpCanUse.Length; i++)
			{
				if (ary_GrpCanUse[i].Length > 0)
				{
					cbFilter.Items.Add(ary_GrpCanUse[i]);
				}
			}
			if (cbFilter.Items.Count > 0)
			{
				cbFilter.SelectedIndex = 0;
			}
			#endregion

			#region --- 全系統文字大小修改程式段 ---
			//取得是否由全系統統一管理文字大小
			if (Func.GetAppGlobalPermanentData("EnableFontSize", "1", false).ToString() == "1")
			{
				//取得字體大小等級
				string strSize = Func.GetAppGlobalPermanentData("FontSize", "2", false).ToString();
				// Used when the size level is not "1", "2" or "3".
				double preFontSize = 13;
				//依等級取得對應的字體大小
				if (strSize == "1")
				{
					double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(), out preFontSize);
				}
				else if (strSize == "2")
				{
					double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(), out preFontSize);
				}
				else if (strSize == "3")
				{
					double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(), out preFontSize);
				}
				// The size is applied to the control, the grid, the dropdown and the export button
				// together so they stay the same.
				this.FontSize = preFontSize;
				myDataGrid.FontSize = preFontSize;
				cbFilter.FontSize = this.FontSize;
				btn_exportExcel.FontSize = preFontSize;
			}
			#endregion

			// These collections are created before the trade API thread starts, because its report
			// reset writes to them.
			this.dict_reportData = new Dictionary<string, ReportData>();
			this.reportMap = new Dictionary<string, RPTExecutionReport>();
			RptFilledOrder commonOrder = new RptFilledOrder();
			RPTExecutionReport commonValid = new RPTExecutionReport();
			RPTReports commonAll = new RPTReports();
			this.list_all_report = new List<ReportData>();
			this.reportDatas = new ObservableCollection<ReportData>();

			// The menu is built once; its first item's text and icon are switched each time it
			// opens.
			this.myDataGrid.ContextMenu = this.CreateContentMenu();
			this.myDataGrid.ContextMenuOpening += myDataGrid_ContextMenuOpening;
			this.myDataGrid.MouseRightButtonUp += this.myDataGrid_MouseRightButtonUp;
			this.myDataGrid.ColumnDisplayIndexChanged += this.myDataGrid_ColumnDisplayIndexChanged;
			// Restores the saved frozen column count; the value must be an integer or int.Parse
			// throws here.
			this.myDataGrid.FrozenColumnCount = int.Parse(Func.GetAppCommonProperty("TWDealReport_ReportFrozenColumn", "0").ToString());
			this.myDataGrid.MouseLeftButtonUp += this.myDataGrid_MouseLeftButtonUp;
			this.myDataGrid.PreviewMouseLeftButtonDown += myDataGrid_PreviewMouseLeftButtonDown;
			this.listReportDataBuffer = new ConcurrentQueue<ReportData>();
			this.timerUpdateDealReport = new Timer();
			// Live reports are merged in batches at most every 100 ms instead of one dispatcher
			// call per report.
			this.timerUpdateDealReport.Interval = 100;
			this.timerUpdateDealReport.Elapsed += this.UpdateDealReport;
			this.timerUpdateDealReport.AutoReset = false;

            #region --- 交易api ---
            //建立交易API
            if (this.TradeAPI == null)
			{
				// CreateTradeAPI connects and then performs the first full report read, all off
				// the UI thread.
				new Thread(new ThreadStart(this.CreateTradeAPI)).Start();
			}
			#endregion
		}
        #endregion

        #region ------------------------------成交回報初始化 ---------------------
		/// <summary>
		/// Registers the layout and visibility messages: from the constructor, and again on each
		/// later Loaded, since the final unload removes them.
		/// </summary>
		private void RegisterLayoutMessages()
		{
			//註冊版面訊息
			Func.RegisterMessage(this, "DockTrader_SetLayoutName", false);
			//視窗顯示
			Func.RegisterMessage(this, "DockTrader_Visible", false);
			//視窗隱藏
			Func.RegisterMessage(this, "DockTrader_Invisible", false);
			Func.RegisterMessage(this, "DockTrader_PopupLayoutBegin", false);
			Func.RegisterMessage(this, "DockTrader_PopupLayoutEnd", false);
			Func.RegisterMessage(this, "DockTrader_LayoutChanging", false);
		}

        /// <summary>
        /// 畫面載入完成
        /// </summary>
        private void UserControl1_Loaded(object sender, RoutedEventArgs e)
		{
			// On the first load the saved columns are restored and the timer started. On a later
			// load the timer restarts only when the panel is not popped out, its layout is
			// visible, it did not come back from a layout change, no drain is running and data is
			// waiting.
			try
			{
				Func.SystemLogger(LogStatus.debug, this, "[" + this.GetHashCode() + "][UserControl1_Loaded]");
				// Must be set before the layout checks below, since visibility messages and
				// UpdateDealReport test it before touching the timer.
				this.isLoaded2 = true;

				//重新載入時重新註冊版面訊息
				if (this.bIsload)
					this.RegisterLayoutMessages();

				#region --- 依設定顯示欄位 ---
				if (this.bIsload == false)
				{
					this.bIsload = true;
					this.RestoreColumnSetting();
					this.timerUpdateDealReport.Start();
				}
				// 非彈出、版面可見、非版面調整中、沒有正在更新且緩衝區有資料時恢復更新
				else if (!IsPopup && dictVisibleLayout.ContainsKey(this.m_sMyLayoutName)
					&& this.m_nDockLayoutChanging != 1
					&& bUpdateDealReport == false && timerUpdateDealReport.Enabled == false
					&& listReportDataBuffer.Count > 0)
				{
					this.timerUpdateDealReport.Start();
				}
				#endregion

				// Clears the layout-change marks now, after the check above has read them.
				m_nDockLayoutChanging = 0;
				IsDockLayoutChanging = false;

				// The layout name comes from the parent Grid's parent control: that control's Tag
				// is a Grid whose Tag is the name. If that chain does not match, the host is
				// asked, and its reply arrives as DockTrader_SetLayoutName.
				if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
				{
					//由父層容器的Tag取得所屬版面名稱
					if (this.Parent is Grid gridParentForTouYa)
					{
						if (gridParentForTouYa.Parent is Control swichButton
							&& swichButton.Tag is Grid tooJiaoGrid
							&& tooJiaoGrid.Tag is string stringLayoutName)
						{
							this.m_sMyLayoutName = stringLayoutName;
						}
					}

					if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
					{
						Func.SendMessage(this, MessageType.SendToHost, null, "DockTrader_GetLayoutName");
					}
				}

				// From here doStatus may act on queued visibility requests.
				this.m_bIsLoadedOver = true;
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// 畫面卸載
		/// </summary>
		private void UserControl1_Unloaded(object sender, RoutedEventArgs e)
		{
			Func.SystemLogger(LogStatus.debug, this, "[" + this.GetHashCode() + "][UserControl1_Unloaded]");
			// Cleared first, so visibility messages arriving after unload are ignored.
			this.isLoaded2 = false;
			this.m_bIsLoadedOver = false;
			this.m_bVisibleStatus = true;

			//非彈出且非版面調整中才停止更新
			if (!this.IsPopup && !this.IsDockLayoutChanging && this.timerUpdateDealReport.Enabled)
			{
				// A popped-out panel or one moving during a layout change keeps its timer running,
				// because it is loaded again straight after.
				this.timerUpdateDealReport.Stop();
			}

			// Read by the next Loaded so that it does not start the timer a second time.
			if (this.IsDockLayoutChanging)
			{
				this.m_nDockLayoutChanging = 1;
			}

			//已從版面移除時釋放交易API並清空資料
			if (this.Parent == null)
			{
				// A null Parent means the panel was removed from the layout for good, so messages
				// are dropped, the API client is logged out and all data is cleared.
				Func.UnRegisterMessage(this, "DockTrader_Visible");
				Func.UnRegisterMessage(this, "DockTrader_Invisible");
				Func.UnRegisterMessage(this, "DockTrader_SetLayoutName");
				Func.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
				Func.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
				Func.UnRegisterMessage(this, "DockTrader_LayoutChanging");
				// Logging out runs on its own thread so the UI thread does not wait on the trade
				// API.
				new Thread(new ThreadStart(this.ReleaseTradeAPI)).Start();
				// Clearing is deferred to ContextIdle, so report rows still queued at higher
				// priority run before the data is emptied.
				this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
				{
					try
					{
						lock (this.reportDataLock)
						{
							this.dict_reportData.Clear();
							this.reportMap.Clear();
							this.reportDatas.Clear();
							this.list_all_report.Clear();
						}
					}
					catch (Exception ex)
					{
						Func.SystemLogger(LogStatus.error, this, ex.StackTrace);
					}
				}));
			}
		}

		/// <summary>
		/// 右鍵選單開啟時依凍結狀態切換第一個項目
		/// </summary>
		private void myDataGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			try
			{
				if (sender is DataGrid)
				{
					// A non-zero FrozenColumnCount turns the first item into "release"; otherwise
					// it offers freezing.
					if (this.myDataGrid.FrozenColumnCount > 0)
					{
						MenuItem subitem = (MenuItem)this.myDataGrid.ContextMenu.Items[0];
						subitem.Header = Func.GetResource("TWDealReport.k07", "Release Column").ToString();
						Image image = new Image();
						image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_unlock.png", ImageFormat.Png, true);
						image.Height = 18;
						image.Width = 18;
						subitem.Icon = image;
					}
					else
					{
						MenuItem subitem = (MenuItem)this.myDataGrid.ContextMenu.Items[0];
						subitem.Header = Func.GetResource("TWDealReport.k01", "Freeze Column").ToString();
						Image image = new Image();
						image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", ImageFormat.Png, true);
						image.Height = 18;
						image.Width = 18;
						subitem.Icon = image;
					}
				}

			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}

		}

		/// <summary>
		/// 建立右鍵選單
		/// </summary>
		public ContextMenu CreateContentMenu()
		{
			// Item Tags pick the action in subitem_Click: 1 freeze or release, 3 CSV export, 2
			// column settings. The first item must stay at index 0, because the menu-opening
			// handler rewrites Items[0].
			ContextMenu contextMenu = new ContextMenu();

			try
			{
				//凍結欄位
				MenuItem subitem = new MenuItem();
				subitem.Header = Func.GetResource("TWDealReport.k01", "").ToString();
				subitem.Tag = 1;
				subitem.FontSize = 14;
				subitem.Click += new RoutedEventHandler(this.subitem_Click);
				Image image = new Image();
				image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", ImageFormat.Png, true);
				image.Height = 18;
				image.Width = 18;
				subitem.Icon = image;
				contextMenu.Items.Add(subitem);

				//匯出CSV
				subitem = new MenuItem();
				subitem.Header = Func.GetResource("TWDealReport.k02", "Column Setting").ToString();
				subitem.Tag = 3;
				subitem.FontSize = 14;
				subitem.Click += new RoutedEventHandler(this.subitem_Click);
				image = new Image();
				image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/csv.png", ImageFormat.Png, true);
				image.Height = 18;
				image.Width = 18;
				subitem.Icon = image;
				contextMenu.Items.Add(subitem);

				//分隔線
				contextMenu.Items.Add(new Separator());

				//欄位設定
				subitem = new MenuItem();
				subitem.Header = Func.GetResource("TWDealReport.k03", "Column Setting").ToString();
				subitem.Tag = 2;
				subitem.FontSize = 14;
				subitem.Click += new RoutedEventHandler(this.subitem_Click);
				image = new Image();
				image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", ImageFormat.Png, true);
				image.Height = 18;
				image.Width = 18;
				subitem.Icon = image;
				contextMenu.Items.Add(subitem);
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
			return contextMenu;
		}

		/// <summary>
		/// 右鍵選單項目點選
		/// </summary>
		private void subitem_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				MenuItem subitem = sender as MenuItem;
				// The Tag set in CreateContentMenu selects the action; a menu item without a
				// numeric Tag throws here and is logged.
				int index = int.Parse(subitem.Tag.ToString());

				switch (index)
				{
					case 1:
						// When columns are already frozen, the index is reset so the line below
						// sets the count to 0 and releases them.
						if (this.myDataGrid.FrozenColumnCount > 0)
						{
							this.frozenColumnIndex = -1;
						}

						// Freezes every column up to the last right-clicked one: right-clicking
						// display index 2 gives a count of 3, and an index of -1 gives 0. The
						// count is saved so the constructor restores it.
						this.myDataGrid.FrozenColumnCount = this.frozenColumnIndex + 1;
						Func.SetAppCommonProperty("TWDealReport_ReportFrozenColumn", this.myDataGrid.FrozenColumnCount.ToString(), false);
						break;

					case 2:
						//取得滑鼠位置並轉換為螢幕座標
						Point pClick = Mouse.GetPosition(subitem);
						// Turns the mouse position relative to the menu item into screen
						// coordinates.
						Point p = subitem.PointToScreen(pClick);
						this.ShowSettingWindow(p);
						break;
					case 3:
						this.ExportCsv(this.myDataGrid, Func.GetResource("TWDealReport.k02", "Report").ToString());
						break;
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// 將可見欄位匯出為CSV檔
		/// </summary>
		public void ExportCsv(DataGrid dataGrid, string name)
		{
			try
			{
				// Fields are first joined with '^' and later turned into quoted CSV fields:
				// headers A, B become "A","B". Only visible columns are written, in Columns
				// collection order rather than display order.
				string csv = null;
				StringBuilder csvhead = new StringBuilder();
				foreach (DataGridColumn dgClo in dataGrid.Columns)
				{
					if (dgClo.Visibility == Visibility.Visible)
					{
						if (csvhead.Length == 0)
						{
							csvhead.Append(dgClo.Header);
						}
						else
						{
							csvhead.Append(string.Format("^{0}", dgClo.Header));
						}
					}
				}
				csv = csvhead.ToString();
				csv = "\"" + csv.Replace("^", "\",\"") + "\"";

				foreach (ReportData dataRow in this.reportDatas)
				{
					StringBuilder row = new StringBuilder();

					// A row with both leg symbols set is a two-leg row; some of its cells are
					// written with one line per leg.
					bool canExportDetail = false;
					if (!string.IsNullOrEmpty(dataRow.SymbolA) && !string.IsNullOrEmpty(dataRow.SymbolB))
					{
						canExportDetail = true;
					}

					// Rows out of view may have no container under virtualization, so the grid
					// scrolls to the row to create one; a row that still has no container is left
					// out of the file.
					DataGridRow dataGridRow = dataGrid.ItemContainerGenerator.ContainerFromItem(dataRow) as DataGridRow;
					if (dataGridRow == null)
					{
						dataGrid.ScrollIntoView(dataRow);
						dataGridRow = dataGrid.ItemContainerGenerator.ContainerFromItem(dataRow) as DataGridRow;
					}

					if (dataGridRow != null)
					{
						bool isFirstCell = true;
						for (int i = 0; i < dataGrid.Columns.Count; i++)
						{
							if (dataGrid.Columns[i].Visibility == Visibility.Visible)
							{
								// Cells that are not TextBlocks, or are not realized, fall back to
								// reading the bound property below.
								TextBlock textBlock = dataGrid.Columns[i].GetCellContent(dataGridRow) as TextBlock;
								if (textBlock == null)
								{
									dataGrid.ScrollIntoView(dataGridRow, dataGrid.Columns[i]);
									textBlock = dataGrid.Columns[i].GetCellContent(dataGridRow) as TextBlock;
								}

								string cellValue = "";
								if (textBlock != null)
								{
									cellValue = textBlock.Text;
									// Commas are removed from every value, so a shown "1,234" is
									// written as 1234.
									if (cellValue.IndexOf(',') >= 0)
									{
										cellValue = textBlock.Text.Replace(",", "");
									}
								}
								else
								{
									// 儲存格不可見時改由繫結屬性取值
									DataGridTextColumn column = dataGrid.Columns[i] as DataGridTextColumn;
									if (column != null)
									{
										// Reads the property named by the column's binding path by
										// reflection; this works only for simple paths that name a
										// property of ReportData.
										Binding bind = column.Binding as Binding;
										if (bind != null && bind.Path != null)
										{
											string path = bind.Path.Path;

											// 以反射取得屬性值
											object value = dataRow.GetType().GetProperty(path)
																					 .GetValue(dataRow, null);
											if (value != null)
											{
												cellValue = value.ToString().Replace(",", "");
											}
										}
									}

								}

								// On a two-leg row, a cell whose text equals the combined value is
								// replaced by the two leg values joined with '|'; the first
								// matching field wins.
								if (canExportDetail)
								{
									if (cellValue.Equals(dataRow.ProductName))
									{
										cellValue = dataRow.ProductNameA + "|" + dataRow.ProductNameB;
									}
									else if (cellValue.Equals(dataRow.Product))
									{
										cellValue = dataRow.ProductA + "|" + dataRow.ProductB;
									}
									else if (cellValue.Equals(dataRow.StrikePrice))
									{
										cellValue = dataRow.StrikePrice + "|" + dataRow.StrikePrice2;
									}
									else if (cellValue.Equals(dataRow.CallPut))
									{
										cellValue = dataRow.CallPut + "|" + dataRow.CallPut2;
									}
									else if (cellValue.Equals(dataRow.BuySell))
									{
										string buySellA = "";
										// A leg whose side is not "買" is prefixed with three
										// spaces.
										if (!dataRow.BuySell1.Equals("買"))
										{
											buySellA = "   " + dataRow.BuySell1;
										}
										else
										{
											buySellA = dataRow.BuySell1;
										}
										string buySellB = "";
										if (!dataRow.BuySell2.Equals("買"))
										{
											buySellB = "   " + dataRow.BuySell2;
										}
										else
										{
											buySellB = dataRow.BuySell2;
										}
										cellValue = buySellA + "|" + buySellB;
									}
								}

								if (isFirstCell)
								{
									row.Append(cellValue);
									isFirstCell = false;
								}
								else
								{
									row.Append("^" + cellValue);
								}
							}
						}

						string rowString = row.ToString();
						rowString = "\"" + rowString.Replace("^", "\",\"") + "\"";
						// The '|' between legs becomes a line break inside the quoted field, so
						// each leg sits on its own line within one CSV cell.
						rowString = rowString.Replace("|", "\r\n");
						// Rows are separated by "\n", while the line breaks inside two-leg cells
						// are "\r\n".
						csv = csv + "\n" + rowString;
					}
				}

				System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog
				{
					Filter = "CSV File|*.csv",
					InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
					Title = Func.GetResource("TWDealReport.k03", "Export CSV").ToString(),
					FileName = name + ".csv",
				};

				if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					// Encoding.UTF8 writes a byte order mark at the start of the file; cancelling
					// the dialog writes nothing.
					File.WriteAllText(saveFileDialog.FileName, csv, Encoding.UTF8);
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, null, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// 匯出按鈕
		/// </summary>
		public void btn_export_Click(object sender, RoutedEventArgs e)
		{
			this.ExportCsv(this.myDataGrid, Func.GetResource("TWDealReport.k02", "Report").ToString());
		}

		private void myDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Remembers the row under the press point before selection changes, for the detail
			// toggle on mouse up.
			rowobj = TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));
		}

		/// <summary>
		/// Walks logical parents upward and returns the first whose type is exactly targetType, so
		/// subclasses do not match; returns null when none does.
		/// </summary>
		private FrameworkElement GetParent(FrameworkElement child, Type targetType)
		{
			var parent = child.Parent;
			if (parent != null)
			{
				if (parent.GetType() == targetType)
					return (FrameworkElement)parent;
				else
					return GetParent((FrameworkElement)parent, targetType);
			}
			return null;
		}

		private void myDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				//找出點選的儲存格或欄位標頭
				DependencyObject OriginalSource = (DependencyObject)e.OriginalSource;
				// Walks the visual tree up from the clicked element until a cell or column header
				// is found; clicks elsewhere or on a header clear the selection.
				while (OriginalSource != null && !(OriginalSource is DataGridCell) && !(OriginalSource is DataGridColumnHeader))
				{
					OriginalSource = VisualTreeHelper.GetParent(OriginalSource);
				}
				if (OriginalSource == null)
				{
					myDataGrid.SelectedIndex = -1;
					return;
				}
				else if (OriginalSource is DataGridColumnHeader)
				{
					myDataGrid.SelectedIndex = -1;
					return;
				}

				//點到儲存格時切換明細顯示
				if (OriginalSource is DataGridCell)
				{
					ReportData reportData = myDataGrid.SelectedItem as ReportData;
					if (reportData != null)
					{
						// Rows without a filled quantity have no fills to show, so nothing
						// toggles.
						if (reportData.CumQty <= 0)
						{
							return;
						}

						if (rowobj == null)
						{
							return;
						}

						if (rowobj.DetailsVisibility == Visibility.Visible)
						{
							rowobj.DetailsVisibility = Visibility.Collapsed;
						}
						else
						{
							//展開明細並讀取各筆成交
							rowobj.DetailsVisibility = Visibility.Visible;
							// Reads the fill data from the raw report kept in reportMap; an ID
							// missing from the map throws KeyNotFoundException, which the outer
							// catch logs.
							RPTExecutionReport reportItem = reportMap[reportData.ReportID];

							string str = null;
							foreach (RPTExecutionReport rpt in this.reportMap.Values)
							{
								str = str + ", " + rpt.ReportID;
							}
							Func.SystemLogger(LogStatus.debug, this, "ReportID=" + reportData.ReportID + " reportMap.value=" + str);
							// The count and the report are captured before the thread starts, so
							// the worker reads fill IDs by index 0 to count-1 from this one
							// report.
							int itemCounter = reportItem.FilledOrdersCount;
							Func.SystemLogger(LogStatus.debug, this, "reportMap.ReportID=" + reportItem.ReportID + " FilledOrdersCount=" + itemCounter);
							// The detail list is emptied before the worker adds fills, so
							// reopening a row does not duplicate them.
							reportData.DetailData.Clear();
							// Each fill is read from the trade API on a worker thread; a read that
							// does not return 1 is logged and skipped.
							new Thread(() => {
								try
								{
									for (int i = 0; i < itemCounter; i++)
									{
										RptFilledOrder reportFilled = new RptFilledOrder();
										string id = reportItem.GetFilledOrderReportID(i);
										int result = TradeAPI.GetReportData(0, id, reportFilled);
										if (result != 1)
										{
											Func.SystemLogger(LogStatus.debug, this, "GetReportData fail" + reportData.ReportID);
											continue;
										}

										try
										{
											ReportData reportDetail = new ReportData(ref reportItem, reportFilled);
											// Invoke is synchronous, so fills are added to
											// DetailData on the UI thread in index order.
											Application.Current.Dispatcher.Invoke(() => {
												reportData.DetailData.Add(reportDetail);
											});
										}
										catch (Exception ex)
										{
											Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
										}
									}
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}).Start();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
		{
			try
			{
				// SaveColumnSetting returns false while two columns briefly share a display index
				// during a move; the host is told only after a consistent layout is saved.
				if (this.SaveColumnSetting())
				{
					Func.SendMessage(this, MessageType.SendToHost, null, "TWDealReport_ChangeDisplayIndex");
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Saves "visible flags|display indices" in Columns order. For three columns where the
		/// second is hidden and the first two swapped, the result is "1,0,1|1,0,2". It is sent to
		/// the host and also stored as an app property; only text and template columns are counted.
		/// </summary>
		private bool SaveColumnSetting()
		{
			try
			{
				List<int> visibles = new List<int>();
				List<int> displayIndexs = new List<int>();
				foreach (var column in this.myDataGrid.Columns)
				{
					DataGridTextColumn textColumn = column as DataGridTextColumn;
					if (textColumn != null)
					{
						visibles.Add((textColumn.Visibility == Visibility.Visible) ? 1 : 0);

						// A repeated display index means the grid is mid-reorder, so nothing is
						// saved and false is returned.
						if (displayIndexs.Contains(textColumn.DisplayIndex))
						{
							return false;
						}
						displayIndexs.Add(textColumn.DisplayIndex);
					}
					else
					{
						DataGridTemplateColumn template = column as DataGridTemplateColumn;
						if (template != null)
						{
							visibles.Add((template.Visibility == Visibility.Visible) ? 1 : 0);

							if (displayIndexs.Contains(template.DisplayIndex))
							{
								return false;
							}
							displayIndexs.Add(template.DisplayIndex);
						}
					}
				}

				string format = string.Join(",", visibles.ToArray()) + "|" + string.Join(",", displayIndexs.ToArray());
				Func.SendMessage(this, MessageType.SendToHost, format, "DockTrader_WriteUserSetting");
				Func.SetAppCommonProperty("TWDealReport_ColumnSetting", format);
				return true;
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
			return true;
		}

		private void RestoreColumnSetting()
		{
			// The handler is detached so the DisplayIndex changes made here do not trigger a save;
			// it is attached again after the catch, so it comes back even when parsing fails.
			this.myDataGrid.ColumnDisplayIndexChanged -= this.myDataGrid_ColumnDisplayIndexChanged;
			try
			{
				string visible = "";
				string displayIndex = "";
				// The setting comes from the parent Grid's DataContext string, or from the saved
				// property when that is empty; without a Grid parent nothing is restored.
				if (this.Parent != null && this.Parent is Grid)
				{
					string data = (this.Parent as Grid).DataContext as string;

					//版面沒有帶設定時改用儲存的欄位設定
					if (string.IsNullOrWhiteSpace(data))
					{
						data = Func.GetAppCommonProperty("TWDealReport_ColumnSetting", "").ToString();
					}

					string[] settings = data.Split('|');
					if (settings.Length > 0)
					{
						visible = settings[0];
					}
					if (settings.Length > 1)
					{
						displayIndex = settings[1];
					}
				}

				if (!string.IsNullOrEmpty(visible))
				{
					string[] visibles = visible.Split(',');
					List<string> new_visibles = new List<string>(visibles);
					// A setting saved with fewer columns than the grid now has is padded: the new
					// columns are hidden and given the next display indices. With 3 saved and 5
					// columns, "0,0" is added to the visible flags and ",3,4" to the indices.
					if (new_visibles.Count < myDataGrid.Columns.Count)
					{
						for (int i = 1; i <= myDataGrid.Columns.Count - visibles.Length; i++)
						{
							new_visibles.Add("0");
							if (!string.IsNullOrEmpty(displayIndex))
							{
								displayIndex = displayIndex + "," + (visibles.Length - 1 + i);
							}
						}
					}

					// A column's position in Columns selects its flag; "0" hides it and any other
					// value shows it.
					foreach (var column in this.myDataGrid.Columns)
					{
						DataGridTextColumn textColumn = column as DataGridTextColumn;
						if (textColumn != null)
						{
							int index = this.myDataGrid.Columns.IndexOf(textColumn);
							if (new_visibles.Count > index)
							{
								if (new_visibles[index] == "0")
								{
									textColumn.Visibility = Visibility.Collapsed;
								}
								else
								{
									textColumn.Visibility = Visibility.Visible;
								}
							}
						}
						else
						{
							DataGridTemplateColumn templateColumn = column as DataGridTemplateColumn;
							if (templateColumn != null && templateColumn.Header != null)
							{
								int index = this.myDataGrid.Columns.IndexOf(templateColumn);
								if (new_visibles.Count > index)
								{
									templateColumn.Visibility = (new_visibles[index] == "0" ? Visibility.Collapsed : Visibility.Visible);
								}
							}
						}
					}
				}

				if (!string.IsNullOrEmpty(displayIndex))
				{
					//	3,2,1,0,5,4,6,7,8,9,10			(idx)
					//	0,1,2,3,4,5												(column header)
					string[] idxs = displayIndex.Split(',');
					// Inverts the saved list from "column to display slot" into "display slot to
					// column". Saved "2,0,1" gives dis = [1,2,0].
					int[] dis = new int[idxs.Length];
					for (int i = 0; i < idxs.Length; i++)
					{
						// A saved index outside the list, or a non-number, throws and stops the
						// restore; the exception is logged.
						dis[int.Parse(idxs[i])] = i;
					}

					// Slots are assigned in ascending order, so moving a column into slot i only
					// shifts columns at i or later and never disturbs slots already placed.
					for (int i = 0; i < dis.Length; i++)
					{
						this.myDataGrid.Columns[dis[i]].DisplayIndex = i;
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
			// Reattached on every path, after the try and catch.
			this.myDataGrid.ColumnDisplayIndexChanged += this.myDataGrid_ColumnDisplayIndexChanged;
		}

		private void myDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// The display index of the right-clicked header or cell is kept for the freeze
				// menu item; right-clicking outside both leaves the last value.
				DependencyObject OriginalSource = (DependencyObject)e.OriginalSource;
				while (OriginalSource != null && !(OriginalSource is DataGridCell) && !(OriginalSource is DataGridColumnHeader))
				{
					OriginalSource = VisualTreeHelper.GetParent(OriginalSource);
				}
				if (OriginalSource == null)
				{
					return;
				}

				if (OriginalSource is DataGridColumnHeader)
				{
					DataGridColumnHeader header = OriginalSource as DataGridColumnHeader;
					frozenColumnIndex = header.DisplayIndex;
				}
				else if (OriginalSource is DataGridCell)
				{
					DataGridCell cell = OriginalSource as DataGridCell;
					frozenColumnIndex = cell.Column.DisplayIndex;
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// 開啟欄位設定視窗
		/// </summary>
		private void ShowSettingWindow(Point point)
		{
			try
			{
				// Opens the settings window modally, owned by the window that hosts this control.
				ColumnSettingWindow columnsetting = new ColumnSettingWindow(this);
				columnsetting.Owner = Window.GetWindow(this);
				columnsetting.ShowDialog();
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// 依欄位設定視窗的結果修改欄位顯示
		/// </summary>
		public void ModifyColumnSetting()
		{
			// Matches each column header text against the names in ColumnSettingWindow.colDatas
			// and uses the first match; columns without a match or without a header keep their
			// visibility.
			foreach (object dataGridCol in this.myDataGrid.Columns)
			{
				var dataGridColText = dataGridCol as DataGridTextColumn;
				if (dataGridColText != null && dataGridColText.Header != null)
				{
					foreach (ColumnData col in ColumnSettingWindow.colDatas)
					{
						if (dataGridColText.Header.ToString() == col.Name)
						{
							dataGridColText.Visibility = (col.Check) ? Visibility.Visible : Visibility.Collapsed;
							break;
						}
					}
				}
				else
				{
					var dataGridColTemplate = dataGridCol as DataGridTemplateColumn;
					if (dataGridColTemplate != null && dataGridColTemplate.Header != null)
					{
						foreach (ColumnData col in ColumnSettingWindow.colDatas)
						{
							if (dataGridColTemplate.Header.ToString() == col.Name)
							{
								dataGridColTemplate.Visibility = (col.Check) ? Visibility.Visible : Visibility.Collapsed;
								break;
							}
						}
					}
				}
			}

			// The new visibility is persisted in the same format RestoreColumnSetting reads.
			this.SaveColumnSetting();
		}
		#endregion

		#region ------------------------------訊息處理 ---------------------

		//處理框架傳來的版面訊息
		public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
		{
			try
			{
				// The message name arrives in Group and the payload in MsgData; unknown names are
				// ignored.
				string System_Msg_Name = Group as string;
				switch (System_Msg_Name)
				{
					//設定所屬版面名稱
					case "DockTrader_SetLayoutName":
						{
							// A name already known, a detached panel, or a payload that is not a
							// string leaves the name unchanged.
							if (!string.IsNullOrWhiteSpace(m_sMyLayoutName)) break;
							if (this.Parent == null) break;
							if (MsgData == null || !(MsgData is string)) break;
							// The reply has the form "layoutName,hashCode"; only the instance
							// whose GetHashCode matches takes the name, so "LayoutA,12345" is
							// accepted only where GetHashCode() returns 12345.
							string[] msg_array = (MsgData as string).Split(',');
							if (msg_array.Length <= 1) break;
							if (msg_array[1] != this.GetHashCode().ToString()) break;
							m_sMyLayoutName = msg_array[0];
						}
						break;
					//版面顯示
					case "DockTrader_Visible":
						{
							// Fills in the layout name from the parent chain or asks the host, the
							// same way Loaded does.
							if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
							{
								if (this.Parent is Grid topGird)
								{
									if (topGird.Parent is Control control
										&& control.Tag is Grid tabsImgGrid
										&& tabsImgGrid.Tag is string compareSameWidget)
									{
										this.m_sMyLayoutName = compareSameWidget;
									}
								}

								if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
								{
									Func.SendMessage(this, MessageType.SendToHost, null, "DockTrader_GetLayoutName");
								}
							}

							if (MsgData == null || !(MsgData is string)) break;
							string key = MsgData as string;

							if (!string.IsNullOrWhiteSpace(key))
							{
								// Every visible layout is recorded, not just this panel's own,
								// because the timer checks membership for its own name later.
								this.dictVisibleLayout[key] = key;
							}

							// Only a loaded, attached panel whose own layout became visible queues
							// a request.
							if (!(this.isLoaded2 && this.Parent != null && key == this.m_sMyLayoutName))
							{
								break;
							}

							// The request is queued and handed to widget_VisibleStatus, created
							// and started on first use and resumed after that, instead of
							// reloading here.
							this.WidgetVisibleStatusQueue.Enqueue("Visible");

							if (this.widget_VisibleStatus == null)
							{
								this.widget_VisibleStatus = new Widget_VisibleStatus(this);
								this.widget_VisibleStatus.Start();
							}
							else
							{
								this.widget_VisibleStatus.Resume();
							}
						}
						break;


					//版面隱藏
					case "DockTrader_Invisible":
						{
							if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
							{
								if (this.Parent is Grid grid)
								{
									if (grid.Parent is Control control
										&& control.Tag is Grid switchImgGrid
										&& switchImgGrid.Tag is string compareTabSwitchWidget)
									{
										this.m_sMyLayoutName = compareTabSwitchWidget;
									}
								}

								if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
								{
									Func.SendMessage(this, MessageType.SendToHost, null, "DockTrader_GetLayoutName");
								}
							}

							if (MsgData == null || !(MsgData is string)) break;
							string key = MsgData as string;

							if (!string.IsNullOrWhiteSpace(key))
							{
								// Removing the layout name is what makes UpdateDealReport and
								// doStatus treat this panel as hidden.
								this.dictVisibleLayout.Remove(key);
							}

							if (!(this.isLoaded2 && this.Parent != null && key == this.m_sMyLayoutName))
							{
								break;
							}

							// Queued like the visible case, so quick visible/hidden switches are
							// resolved by the last request in doStatus.
							this.WidgetVisibleStatusQueue.Enqueue("InVisible");

							if (this.widget_VisibleStatus == null)
							{
								this.widget_VisibleStatus = new Widget_VisibleStatus(this);
								this.widget_VisibleStatus.Start();
							}
							else
							{
								this.widget_VisibleStatus.Resume();
							}
						}
						break;
					//版面開始彈出
					case "DockTrader_PopupLayoutBegin":
						if (MsgData == null || !(MsgData is string)) break;
						string keyx = MsgData as string;
						// Popup begin and end apply only to messages naming this panel's own
						// layout; a popped-out panel keeps its timer running across Unloaded.
						if (string.IsNullOrWhiteSpace(keyx) || keyx != this.m_sMyLayoutName)
						{
							break;
						}

						this.IsPopup = true;
						break;

					case "DockTrader_PopupLayoutEnd":
						if (MsgData == null || !(MsgData is string)) break;
						string keyy = MsgData as string;
						if (string.IsNullOrWhiteSpace(keyy) || keyy != this.m_sMyLayoutName)
						{
							break;
						}

						IsPopup = false;
						break;

					//版面調整中
					case "DockTrader_LayoutChanging":
						// Marks a layout change so the coming Unloaded keeps the timer running and
						// only records the change for the next Loaded.
						IsDockLayoutChanging = true;

						if (this.Parent is Grid parentsHandle)
						{
							if (parentsHandle.Parent is Control parent && parent.Tag is Grid grouping)
							{
								if (grouping.Tag is string layoutName)
								{
									this.m_sMyLayoutName = layoutName;
								}
							}
						}
						if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
						{
							Func.SendMessage(this, MessageType.SendToHost, null, "DockTrader_GetLayoutName");
						}
						break;

					default:
						break;
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		//處理佇列中最後一個顯示狀態
		public void doStatus(Object state)
		{
			try
			{
				// Before Loaded has finished, the request is left queued and widget_VisibleStatus
				// is resumed so it can come back later.
				if (this.m_bIsLoadedOver == false)
				{
					this.widget_VisibleStatus.Resume();
					return;
				}

				string msgTemp = null;
				Func.SystemLogger(LogStatus.debug, this, "[" + this.GetHashCode().ToString() + "]" + string.Format("[doStatus] WidgetVisibleStatusQueue：{0}", this.WidgetVisibleStatusQueue.Count));
				if (this.WidgetVisibleStatusQueue.Count > 0)
				{
					// Drains the queue and keeps only the last request, so "Visible, InVisible,
					// Visible" counts as a single "Visible".
					while (true)
					{
						string msg;
						if (!this.WidgetVisibleStatusQueue.TryDequeue(out msg))
						{
							break;
						}

						msgTemp = msg;
					}

					// Waits one second on the calling thread before acting, so the layout set can
					// settle after quick switches.
					Thread.Sleep(1000);
					// Acts only on a change of state: the panel loads when the last request is
					// "Visible", it is currently unloaded and its layout is in the visible set,
					// and it unloads when the last request is "InVisible", it is loaded and its
					// layout is gone. Any other combination does nothing.
					if (!(!this.m_bVisibleStatus && msgTemp == "Visible" && this.dictVisibleLayout.ContainsKey(this.m_sMyLayoutName)))
					{
						if (this.m_bVisibleStatus && msgTemp == "InVisible" && !this.dictVisibleLayout.ContainsKey(this.m_sMyLayoutName))
						{
							this.Widget_InVisible();
							this.timerUpdateDealReport.Stop();
						}
					}
					else
					{
						this.Widget_Visible();
						this.timerUpdateDealReport.Start();
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		//版面顯示：重設資料並重新取得成交回報
		public void Widget_Visible()
		{
			try
			{
				this.m_bVisibleStatus = true;
				// New collections replace the old ones under the lock, so rows still held by older
				// work do not reach the new data.
				lock (this.reportDataLock)
				{
					this.listReportDataBuffer = new ConcurrentQueue<ReportData>();
					this.dict_reportData = new Dictionary<string, ReportData>();
					this.list_all_report = new List<ReportData>();
				}

                // Column restore must run on the UI thread; Invoke waits for it before the reload
                // starts.
                Application.Current.Dispatcher.Invoke(() => {
					this.RestoreColumnSetting();
				});

				Func.SystemLogger(LogStatus.debug, this, "[" + this.GetHashCode().ToString() + "][DockTrader_Visible]");

                // GetAllValidReport subscribes and runs a full report reset, which blocks on the
                // trade API, so it runs on its own thread.
                new Thread(new ThreadStart(this.GetAllValidReport)).Start();
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		//版面隱藏：取消訂閱並清空資料
		public void Widget_InVisible()
		{
			try
			{
				this.m_bVisibleStatus = false;
				Func.SystemLogger(LogStatus.debug, this, "[" + this.GetHashCode().ToString() + "][DockTrader_InVisible]");

				// Unsubscribing runs on its own thread; the rows still shown in the grid are not
				// cleared here.
				new Thread(new ThreadStart(this.RemoveSubscribeValidReport)).Start();

				// With the dictionary cleared, the next live report for a known ID is added as a
				// new row.
				lock (this.reportDataLock)
				{
					this.dict_reportData.Clear();
					this.list_all_report.Clear();
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}
		#endregion

		#region ------------------------------交易API ---------------------
		/// <summary>
		/// 建立交易API: the panel's own trade client (as 042 creates its own), connected to the
		/// trading core, with its connection and report events; then every deal report is read.
		/// </summary>
		private void CreateTradeAPI()
		{
			try
			{
				// Handlers are attached before Connect, so connection messages and report resets
				// from the API arrive from the start; TradeAPI is set before Connect as well.
				CTCTradeAPIEx api = new CTCTradeAPIEx();
				api.OnCommandMsg += this.TradeAPI_OnCommandMsg;
				api.OnReportReset += this.TradeAPI_OnReportReset;
				this.TradeAPI = api;
				// Connect counts as successful when it returns a positive value; the flag is only
				// logged, and the report read below runs either way.
				this.bTradeAPIconnect = api.Connect(".", Func.GetAppGlobalPermanentData("TCSystemName", "").ToString(), Util.RSADecrypt(Prop.AppServiceKey), 0) > 0;
				// The first full read also subscribes to execution reports.
				this.GetAllValidReport();
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// 釋放交易API: its events are detached and the client logged out.
		/// </summary>
		private void ReleaseTradeAPI()
		{
			try
			{
				if (this.TradeAPI == null) return;
				this.TradeAPI.OnCommandMsg -= this.TradeAPI_OnCommandMsg;
				this.TradeAPI.OnReportReset -= this.TradeAPI_OnReportReset;
				this.TradeAPI.OnExecutionReport -= this.TradeAPI_OnExecutionReport;
				// TradeAPI stays set after logout, so GetAllValidReport would subscribe on the
				// same client again.
				this.TradeAPI.Logout();
				this.bTradeAPIconnect = false;
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// 訂閱成交回報並重新讀取全部成交回報
		/// </summary>
		private void GetAllValidReport()
		{
			if (this.TradeAPI == null) return;
			// Removing before adding keeps a single subscription however often this runs, for
			// example on each Visible.
			this.TradeAPI.OnExecutionReport -= this.TradeAPI_OnExecutionReport;
			this.TradeAPI.OnExecutionReport += this.TradeAPI_OnExecutionReport;
			this.TradeAPI_OnReportReset();
		}

		/// <summary>
		/// 取消訂閱成交回報
		/// </summary>
		private void RemoveSubscribeValidReport()
		{
			if (this.TradeAPI != null) this.TradeAPI.OnExecutionReport -= this.TradeAPI_OnExecutionReport;
		}
		#endregion

		#region ------------------------------交易API事件 ---------------------
		private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
		{
			Func.SystemLogger(LogStatus.debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") [TradeAPI_OnCommandMsg] MsgType=" + MsgType + " MsgCode=" + MsgCode + " MsgString=" + MsgString);

			try
			{
				// Only message type 2 with code 0 is acted on: all report data is cleared on the
				// UI thread; other codes only get logged above.
				if (MsgType == 2)	//Connect
				{
					switch (MsgCode)
					{
						case 0:
							//清空全部成交回報
							this.Dispatcher.BeginInvoke((ThreadStart)(() => {
								this.reportDatas.Clear();
								this.reportMap.Clear();
								lock (this.reportDataLock)
								{
									this.dict_reportData.Clear();
									this.list_all_report.Clear();
								}
							}));
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// 回報重置時重新讀取全部成交回報
		/// </summary>
		private void TradeAPI_OnReportReset()
		{
			try
			{
				Func.SystemLogger(LogStatus.debug, this, "[" + this.GetHashCode().ToString() + "][TradeAPI_OnReportReset] TradeAPIconnect = " + this.bTradeAPIconnect);
				RPTReports rpts = new RPTReports();
				// Type 3 with an empty ID fills rpts with the IDs of all reports; each one is read
				// individually below.
				this.TradeAPI.GetReportData(3, "", rpts);
				Func.SystemLogger(LogStatus.debug, this, "[TradeAPI_OnReportReset] reportCount = " + rpts.Count);

				// reportMap and list_all_report are emptied before the reload, while
				// dict_reportData is kept, so rows for known IDs are updated in place rather than
				// replaced.
				this.reportMap.Clear();
				lock (this.reportDataLock)
				{
					this.list_all_report.Clear();
				}

				// Wait blocks until the UI thread has cleared the grid, drained pending live rows
				// and shown the loading panel, so no stale buffered row lands after the reload
				// starts.
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
				{
					try
					{
						this.reportDatas.Clear();
						ReportData retPop;
						while (this.listReportDataBuffer.TryDequeue(out retPop)) { }
						//顯示載入中
						this.border_loading.Visibility = Visibility.Visible;
					}
					catch (Exception ex)
					{
						Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
					}
				})).Wait();

				// Reads from the last ID to the first, and each row is appended, so
				// list_all_report ends in the reverse of the order rpts returns.
				for (int i = rpts.Count - 1; i >= 0; --i)
				{
					string id = rpts.GetReportID(i);
					RPTExecutionReport rpt = new RPTExecutionReport();
					// Reports that fail to read or have no filled quantity are skipped, so they
					// are neither in reportMap nor shown.
					if (this.TradeAPI.GetReportData(0, id, rpt) != 1 || rpt.CumQty <= 0)
					{
						continue;
					}

					// A second, separate read is stored for detail lookups, so the object passed
					// on to build the row is not the one kept in the map.
					this.reportMap[id] = new RPTExecutionReport();
					this.TradeAPI.GetReportData(0, id, this.reportMap[id]);

					// useDispatcher false builds or updates the row straight away and queues its
					// list append at ContextIdle instead of going through the timer buffer.
					this.SendMessageToUC2(rpt, false);
				}

				//資料讀取完後更新畫面
				this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
				{
					try
					{
						// This runs at ContextIdle, the same priority as the list appends queued
						// above, so it runs after them and the filter sees every loaded row; the
						// ItemsSource is then reset and the loading panel hidden.
						this.CbFilter_SelectionChanged(null, null);
						this.myDataGrid.ItemsSource = null;
						this.myDataGrid.ItemsSource = this.reportDatas;
						this.border_loading.Visibility = Visibility.Collapsed;
					}
					catch (Exception ex)
					{
						Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
					}
				}));
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		//將回報轉為畫面資料
		private void SendMessageToUC2(RPTExecutionReport report, bool useDispatcher, DispatcherPriority priority = DispatcherPriority.ContextIdle)
		{
            // Builds or updates a display row from a raw report. With useDispatcher false, an
            // existing row for the ID is updated in place, and a new one is stored and appended to
            // the full list on the UI thread. With useDispatcher true, a new row is always built
            // and queued for UpdateDealReport to merge.
            ReportData reportData;
			try
			{
                string transact = "";
				string transactTime = "";
				//成交日期時間由UTC轉為本地時間
				if (report.TransactDate == 0)
                {
					try
                    {
						// With no transaction date, the date shows "-" and only the time is
						// converted from UTC to local time.
						transact = "-";
						// TransactTime is read as HHMMSS digits: 93015 gives 9, 30 and 15,
						// formatted as "09:30:15".
						transactTime = string.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);
                        transactTime = DateTime.SpecifyKind(DateTime.Parse(transactTime), DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss");
                    }
					catch (Exception)
					{
						transactTime = "";
					}
				}
				else
				{
					transact = report.TransactDate.ToString();

                    try
                    {
						if (transact.Length >= 8)
                        {
							// An 8-digit yyyyMMdd date becomes yyyy/MM/dd; the converted local
							// date then replaces it, because the UTC-to-local shift can change the
							// day.
							transact = transact.Substring(0, 4) + "/" + transact.Substring(4, 2) + "/" + transact.Substring(6, 2);
                        }
						transactTime = string.Format("{0:00}:{1:00}:{2:00}", report.TransactTime / 10000 % 100, report.TransactTime / 100 % 100, report.TransactTime % 100);
                        // The date and time are converted only when the formatted date has exactly
                        // 10 characters; otherwise both stay as formatted. A parse failure blanks
                        // only the time.
                        if (transact.Length == 10)
                        {
                            DateTime utcTime = DateTime.SpecifyKind(DateTime.Parse(transact + " " + transactTime), DateTimeKind.Utc);
                            DateTime localTime = utcTime.ToLocalTime();
                            transact = localTime.ToString("yyyy/MM/dd");
                            transactTime = localTime.ToString("HH:mm:ss");
                        }
                    }
					catch (Exception)
					{
						transactTime = "";
					}
				}

				string cond = "";
                // For order types 5 and 6 the condition column shows the trailing amount; for any
                // other type it stays empty.
                if(report.OrderType == 5 || report.OrderType == 6)
                {
					if(cond != "")
                    {
						cond += ",";
                    }
					cond += report.TrailingAmount.ToString();
                }
				// When the report's stop price is not positive, the "TouchPrice" item is tried,
				// then the last space-separated token of TouchCondition converted to trade units.
				long stopPrice = report.StopPrice;
                if(stopPrice <= 0)
                {
					long.TryParse(report.GetItemData("TouchPrice"), out stopPrice);
					if (stopPrice <= 0)
					{
						string[] priceTexts = report.TouchCondition.Split(' ');
						if (priceTexts.Length > 0)
						{
							stopPrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, priceTexts[priceTexts.Length - 1]);
						}
					}
				}

				// Stays 0 when "SlicedType" is missing or is not an integer.
				int slicedType = 0;
				Int32.TryParse(report.GetItemData("SlicedType"), out slicedType);

				reportData = null;
				bool retAdd = false;

				// This lock guards only the if/else that follows, so the dictionary lookup, the
				// in-place update and the new-row branch are under reportDataLock.
				lock (this.reportDataLock)
				if (useDispatcher == false && this.dict_reportData.ContainsKey(report.ReportID))
				{
					//已存在的回報直接更新
					retAdd = true;
					reportData = this.dict_reportData[report.ReportID];
					// For ExecType 12 only the error code and text change, and every other shown
					// field keeps its earlier value.
					if (report.ExecType == 12)
					{
						reportData.ErrorCode = report.ErrorCode;
						reportData.ExecTypeText = report.ExecTypeText;
					}
					else
					{
						reportData.PositionEffect = report.PositionEffect;
						reportData.ExecType = report.ExecType;
						reportData.Date = transact;
						reportData.Time = transactTime;
						reportData.Account = report.Account;
						reportData.ReportID = report.ReportID;
						reportData.Status = report.ExecType.ToString() + ": " + Trade.GetExecTypeText(report.ExecType);
						reportData.OrderQty = report.OrderQty < 0 ? 0 : report.OrderQty;
						reportData.OriginalQty = report.OriginalQty < 0 ? 0 : report.OriginalQty;
						reportData.CumQty = report.CumQty < 0 ? 0 : report.CumQty;
						// A negative stop price shows as empty; a zero price is still formatted.
						reportData.StopPrice = (stopPrice < 0) ? "" : Util.ConvertToDisplay2(report.Symbol, stopPrice);
						reportData.OrderPrice = Util.ConvertToDisplay(report.Symbol, report.Price);
						string avgPriceDisplayValue;
						//依商品跳動單位決定均價顯示的小數位數
						Util.InstrumentInfo instrumentInfo = Util.GetInstrumentInfo(report.Symbol);
						int numberAfterPoint = -1;
						decimal tickSize = default(decimal);
						string tickSizeString = "";
						// Decimal places for the average price come from the tick size: "0.05"
						// gives 2, so 3 places are shown, and "1" gives 0, so 1 place is shown. An
						// unparsable tick size uses the default display; Int64.MinValue shows as
						// empty.
						if (decimal.TryParse(instrumentInfo.TickSize, out tickSize))
						{
							tickSizeString = tickSize.ToString();
							if (tickSizeString.IndexOf('.') > 0)
							{
								numberAfterPoint = tickSizeString.Length - tickSizeString.IndexOf('.') - 1;
							}
							else
							{
								numberAfterPoint = 0;
							}
							avgPriceDisplayValue = ((report.AvgPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay2(report.Symbol, report.AvgPrice, true, numberAfterPoint + 1));
						}
						else
						{
							avgPriceDisplayValue = ((report.AvgPrice == Int64.MinValue) ? "" : Util.ConvertToDisplay(report.Symbol, report.AvgPrice));
						}

						reportData.AvgPrice = avgPriceDisplayValue;
						reportData.C13 = report.ExecType.ToString();
						reportData.ErrorCode = report.ErrorCode;
						reportData.ExecTypeText = report.ExecTypeText;
						reportData.Trader = report.UserKey1;
						reportData.OrderType = report.OrderType;
						reportData.TimeInForce = report.TimeInForce;
						reportData.OrderID = report.OrderID;
						reportData.COND = cond;
						reportData.ItsOdSeq = report.GetItemData("ItsOdSeq");
						reportData.LeavesQty = report.LeavesQty;
						// Strike price and call/put are shown only for symbols starting with
						// "TC.O."; other symbols get empty strings.
						reportData.StrikePrice = report.Symbol.StartsWith("TC.O.") ? ((report.StrikePrice < 0) ? "" : Util.ConvertToDisplay(report.Symbol, report.StrikePrice)) : "";
						reportData.CallPut = report.Symbol.StartsWith("TC.O.") ? report.CallPut : "";

						reportData.Symbol = report.Symbol;
						reportData.Group = report.Group;
						reportData.TouchCondition = report.TouchCondition;
						reportData.SlicedType = slicedType;
						reportData.Strategy = report.Strategy;
						reportData.UserKey1 = report.UserKey1;
						reportData.Source = report.GetItemData("OrgSource");
						if (report.DayTrade == 1)
						{
							reportData.DayTrade = "Y";
						}
						// Order types 1, 3 and 25 show a resource text instead of the numeric
						// price.
						if (reportData.OrderType == 1 || reportData.OrderType == 3)
						{
							reportData.OrderPrice = Func.GetResource("TWOrderReport.OrderType1", null).ToString();
						}
						else if (reportData.OrderType == 25)
						{
							reportData.OrderPrice = Func.GetResource("TWOrderReport.OrderType25", null).ToString();
						}
						reportData.loggedMember();
					}
				}
				else
				{
					// The ReportData constructor fills the row from the report; only the day-trade
					// mark is set here.
					reportData = new ReportData(ref report);
					if (report.DayTrade == 1)
					{
						reportData.DayTrade = "Y";
					}
				}

				// Live rows are only queued; the timer is started only when the panel is loaded
				// and its layout is visible, otherwise the rows wait for a later Loaded or
				// Visible.
				if (useDispatcher)
				{
					//先放入緩衝區，由timer批次更新
					this.listReportDataBuffer.Enqueue(reportData);
					if (this.isLoaded2)
					{
						if (this.dictVisibleLayout.ContainsKey(this.m_sMyLayoutName))
						{
							this.timerUpdateDealReport.Start();
						}
					}
				}
				else
				{
					// Only a new row is added to the dictionary; an updated one is already in it.
					if (retAdd == false)
					{
						lock (this.reportDataLock)
						{
							this.dict_reportData[report.ReportID] = reportData;
						}
					}
					// A row with a negative ExecType is kept in the dictionary but not added to
					// the full list, so it never appears in the grid.
					if (reportData.ExecType >= 0)
					{
                        // The append runs on the UI thread at the given priority, which lets a
                        // reset's later filter call run after every append.
                        this.Dispatcher.BeginInvoke(priority, (ThreadStart)(() => {
							try
							{
								lock (this.reportDataLock)
								{
									this.list_all_report.Add(reportData);
								}
							}
							catch (Exception ex)
							{
								Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
							}
						}));
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

        /// <summary>
        /// 由緩衝區批次更新成交回報
        /// </summary>
        private void UpdateDealReport(Object sender, EventArgs e)
		{
			// The timer is stopped first; the end of this method starts it again if more rows are
			// waiting.
			timerUpdateDealReport.Stop();
			// This lock covers the whole drain below, so SendMessageToUC2 and the visibility
			// handlers cannot change the dictionary while rows are merged.
			lock (this.reportDataLock)
			if (bUpdateDealReport == false && this.listReportDataBuffer.Count() > 0)
			{
				bUpdateDealReport = true;

				ReportData reportData1;

				// Every queued row is merged, however many arrived since the last tick.
				while (this.listReportDataBuffer.TryDequeue(out reportData1))
				{
					ReportData reportData = null;
					reportData1.loggedMember();

					// A known ReportID copies the new values onto the existing row object, which
					// the grid already shows, instead of inserting a duplicate.
					if (this.dict_reportData.ContainsKey(reportData1.ReportID))
					{
						reportData = this.dict_reportData[reportData1.ReportID];
						if (reportData1.ExecType == 12)
						{
							reportData.ErrorCode = reportData1.ErrorCode;
							reportData.ExecTypeText = reportData1.ExecTypeText;
						}
						else
						{
							reportData.PositionEffect = reportData1.PositionEffect;
							reportData.ExecType = reportData1.ExecType;
							reportData.Date = reportData1.Date;
							reportData.Time = reportData1.Time;
							reportData.Status = reportData1.Status;
							reportData.OrderQty = reportData1.OrderQty;
							reportData.OriginalQty = reportData1.OriginalQty;
							reportData.CumQty = reportData1.CumQty;
							reportData.StopPrice = reportData1.StopPrice;
							reportData.OrderPrice = reportData1.OrderPrice;
							reportData.AvgPrice = reportData1.AvgPrice;
							reportData.C13 = reportData1.C13;
							reportData.ErrorCode = reportData1.ErrorCode;
							reportData.ExecTypeText = reportData1.ExecTypeText;
							reportData.Trader = reportData1.UserKey1;
							reportData.OrderType = reportData1.OrderType;
							reportData.TimeInForce = reportData1.TimeInForce;
							reportData.OrderID = reportData1.OrderID;
							reportData.COND = reportData1.COND;
							reportData.ItsOdSeq = reportData1.ItsOdSeq;
							reportData.LeavesQty = reportData1.LeavesQty;
							reportData.Account = reportData1.Account;
							reportData.ReportID = reportData1.ReportID;
							reportData.StrikePrice = reportData1.StrikePrice;
							reportData.CallPut = reportData1.CallPut;
							reportData.Symbol = reportData1.Symbol;
							reportData.Group = reportData1.Group;
							reportData.TouchCondition = reportData1.TouchCondition;
							reportData.SlicedType = reportData1.SlicedType;
							reportData.Strategy = reportData1.Strategy;
							reportData.UserKey1 = reportData1.UserKey1;
							reportData.Source = reportData1.Source;
							reportData.DayTrade = reportData1.DayTrade;
							if (reportData.OrderType == 1 || reportData.OrderType == 3)
							{
								reportData.OrderPrice = Func.GetResource("TWOrderReport.OrderType1", null).ToString();
							}
							else if (reportData.OrderType == 25)
							{
								reportData.OrderPrice = Func.GetResource("TWOrderReport.OrderType25", null).ToString();
							}
						}
					}
					else
					{
						// A new ID is stored in the dictionary now, and added to the lists on the
						// UI thread.
						reportData = reportData1;
						this.dict_reportData[reportData.ReportID] = reportData;

						// BeginInvoke does not block, so the lock taken inside the callback is
						// acquired after this drain releases it.
						this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
						{
							try
							{
								lock (this.reportDataLock)
								{
									this.list_all_report.Insert(0, reportData);
								}

								//依下拉選單的分類決定是否顯示
								bool retAdd = true;
								string selectItem = "";
								if (this.cbFilter.SelectedItem != null)
								{
									selectItem = this.cbFilter.SelectedItem.ToString();
								}
								// The currently selected dropdown item decides whether the new row
								// is shown; a name missing from dict_GrpAvailable means all rows
								// are shown.
								GrpAvailable selectGrp = GrpAvailable.GRP_ALL;
								if (this.dict_GrpAvailable.ContainsKey(selectItem))
								{
									selectGrp = (GrpAvailable)this.dict_GrpAvailable[selectItem];
								}
								switch (selectGrp)
								{
									case GrpAvailable.GRP_TWF:  //顯示國內商品
										// GRP_TWF keeps only symbols that contain ".TWF.";
										// GRP_NOT_TWF keeps only those that do not.
										if (reportData.Symbol.IndexOf(".TWF.") < 0)
										{
											retAdd = false;
										}
										break;
									case GrpAvailable.GRP_NOT_TWF:  //顯示國外商品
										if (reportData.Symbol.IndexOf(".TWF.") >= 0)
										{
											retAdd = false;
										}
										break;
									case GrpAvailable.GRP_ALL:  //顯示全部
									default:
										break;
								}
								if (retAdd == true)
								{
									// New rows go to the top of both the full list and the grid,
									// so the newest appears first.
									this.reportDatas.Insert(0, reportData);
								}
							}
							catch (Exception ex)
							{
								Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
							}
						}));
					}
				}

				// After the merge, an expanded selected row gets its fills read again, because new
				// executions may have added fills.
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
				{
					try
					{
						//選取的列明細已展開時重新讀取明細
						ReportData reportDataSelected = this.myDataGrid.SelectedItem as ReportData;
						if (reportDataSelected != null && reportDataSelected.CumQty > 0
							&& this.rowobj is DataGridRow
							&& rowobj.DetailsVisibility == Visibility.Visible)
						{
							// As on expand, the raw report comes from reportMap, and an ID missing
							// from it throws, which is logged.
							RPTExecutionReport reportItem = this.reportMap[reportDataSelected.ReportID];

							int itemCounter = reportItem.FilledOrdersCount;
							Func.SystemLogger(LogStatus.debug, this, "ReportID=" + reportItem.ReportID + " FilledOrdersCount=" + itemCounter);
							reportDataSelected.DetailData.Clear();

							new Thread(() => {
								try
								{
									for (int i = 0; i < itemCounter; i++)
									{
										RptFilledOrder reportFilled = new RptFilledOrder();
										string id = reportItem.GetFilledOrderReportID(i);
										int result = this.TradeAPI.GetReportData(0, id, reportFilled);
										if (result == 1)
                                        {
											ReportData reportDetail = new ReportData(ref reportItem, reportFilled);

											Application.Current.Dispatcher.Invoke(() => {

												reportDataSelected.DetailData.Add(reportDetail);
											});
										}
										else
										{
											Func.SystemLogger(LogStatus.debug, this, "GetReportData fail" + reportItem.ReportID);
										}
									}
								}
								catch (Exception ex)
								{
									Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
								}
							}).Start();
						}
					}
					catch (Exception ex)
					{
						Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
					}
				}));
				// Cleared inside the lock once the merge is done, so a later tick can drain again.
				bUpdateDealReport = false;
			}


			//只在版面可見時繼續更新
			if (this.isLoaded2)
			{
				// Restarts the timer only while loaded and visible and only if rows arrived during
				// the drain; otherwise it stays stopped until new data starts it.
				if (dictVisibleLayout.ContainsKey(this.m_sMyLayoutName))
				{
					if (this.listReportDataBuffer.Count() > 0)
					{
						this.timerUpdateDealReport.Start();
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// 收到成交回報
		/// </summary>
		private void TradeAPI_OnExecutionReport(string recReportID)
		{
			Func.SystemLogger(LogStatus.debug, this, "[" + this.GetHashCode().ToString() + "][TradeAPI_OnExecutionReport]  TradeAPIconnect = " + this.bTradeAPIconnect + " ReportID = " + recReportID);
			string recID = recReportID;
			try
			{
				RPTExecutionReport report = new RPTExecutionReport();
				// Each event carries only an ID, so the full report is read from the API; a failed
				// read or a report with no filled quantity removes any raw copy kept for that ID
				// and goes no further.
				int resultCode = this.TradeAPI.GetReportData(0, recID, report);
				if (resultCode != 1 || report.CumQty <= 0)
				{
					//未成交的回報不處理
					if (this.reportMap.ContainsKey(recID))
					{
						this.reportMap.Remove(recID);
					}
					Func.SystemLogger(LogStatus.debug, this, "(" + Thread.CurrentThread.ManagedThreadId + ") [TradeAPI_OnExecutionReport] (" + resultCode + ") ReportID = " + recReportID);
					return;
				}

				// A separate read refreshes the raw copy used for fill details, apart from the
				// report used to build the row.
				this.reportMap[recReportID] = new RPTExecutionReport();
				this.TradeAPI.GetReportData(0, recReportID, this.reportMap[recReportID]);
				try
				{
					// Live reports go through the buffer and timer, so bursts of events turn into
					// batched grid updates.
					this.SendMessageToUC2(report, true, DispatcherPriority.Normal);
				}
				catch (Exception ex)
				{
					Func.SystemLogger(LogStatus.error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, "(" + Thread.CurrentThread.ManagedThreadId + ") " + ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// 依下拉選單分類重新篩選顯示資料
		/// </summary>
		private void CbFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Called also from the reset with null arguments; it returns early if the collections
			// are not created yet.
			if (this.list_all_report == null || this.reportDatas == null)
			{
				return;
			}

			try
			{
				this.reportDatas.Clear();
				List<ReportData> listSnapshot;
				lock (this.reportDataLock)
				{
					// Iterates a copy taken under the lock, so other threads adding to or
					// replacing the list cannot disturb the loop.
					listSnapshot = this.list_all_report.ToList();
				}
				// Rows are re-added in list order, using the same ".TWF." test as new rows in
				// UpdateDealReport.
				foreach (ReportData dataRow in listSnapshot)
				{
					bool retAdd = true;
					string selectItem = "";
					if (this.cbFilter.SelectedItem != null)
                    {
						selectItem = this.cbFilter.SelectedItem.ToString();
                    }
					GrpAvailable selectGrp = GrpAvailable.GRP_ALL;
					if (this.dict_GrpAvailable.ContainsKey(selectItem))
                    {
						selectGrp = (GrpAvailable)this.dict_GrpAvailable[selectItem];
                    }
					switch (selectGrp)
					{
						case GrpAvailable.GRP_TWF:  //顯示國內商品
							if (dataRow.Symbol.IndexOf(".TWF.") < 0)
							{
								retAdd = false;
							}
							break;
						case GrpAvailable.GRP_NOT_TWF:  //顯示國外商品
							if (dataRow.Symbol.IndexOf(".TWF.") >= 0)
							{
								retAdd = false;
							}
							break;
						case GrpAvailable.GRP_ALL:  //顯示全部
						default:
							break;
					}
					if (retAdd == true)
					{
						this.reportDatas.Add(dataRow);
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}

			// Refreshes the fills of an expanded selected row after the rebuild, the same way
			// UpdateDealReport does.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
			{
				try
				{
					//選取的列明細已展開時重新讀取明細
					ReportData reportDataSelected = this.myDataGrid.SelectedItem as ReportData;
					if (reportDataSelected != null && reportDataSelected.CumQty > 0
						&& this.rowobj is DataGridRow
						&& rowobj.DetailsVisibility == Visibility.Visible)
					{

						RPTExecutionReport reportItem = this.reportMap[reportDataSelected.ReportID];

						int itemCounter = reportItem.FilledOrdersCount;
						Func.SystemLogger(LogStatus.debug, this, "ReportID=" + reportItem.ReportID + " FilledOrdersCount=" + itemCounter);
						reportDataSelected.DetailData.Clear();

						new Thread(() => {
							try
							{
								for (int i = 0; i < itemCounter; i++)
								{
									RptFilledOrder reportFilled = new RptFilledOrder();
									string id = reportItem.GetFilledOrderReportID(i);
									int result = this.TradeAPI.GetReportData(0, id, reportFilled);
									if (result == 1)
									{
										ReportData reportDetail = new ReportData(ref reportItem, reportFilled);

										Application.Current.Dispatcher.Invoke(() => {

											reportDataSelected.DetailData.Add(reportDetail);
										});
									}
									else
									{
										Func.SystemLogger(LogStatus.debug, this, "GetReportData fail" + reportItem.ReportID);
									}
								}
							}
							catch (Exception ex)
							{
								Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
							}
						}).Start();
					}
				}
				catch (Exception ex)
				{
					Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
				}
			}));
		}

		/// <summary>
		/// 載入列時依是否為複式單設定儲存格樣式
		/// </summary>
		private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
		{
			lock (this.reportDatas)
			{
				// The indices of only currently visible rows are sent to the DataGrid_LoadingRow method,
				// you cannot assume that the indices of rows are equal to those in the data source.
				int rowIndex = e.Row.GetIndex();
				ReportData dataRow = this.myDataGrid.Items[rowIndex] as ReportData;
				// A row counts as two-leg when both leg symbols are non-empty; its cells get the
				// style variants ending in "2".
				bool IsCanonExclusion = dataRow.SymbolA != string.Empty && dataRow.SymbolB != string.Empty;

				// Columns 1, 2, 13, 14 and 20 are addressed by their place in the Columns
				// collection, not by display order, so the styles follow the columns when they are
				// reordered.
				FrameworkElement ele = this.myDataGrid.Columns[1].GetCellContent(e.Row);

				if (ele != null && ele.Parent != null && ele.Parent is DataGridCell)
				{
					if (IsCanonExclusion)
					{
						(ele.Parent as DataGridCell).Style = this.FindResource("TWDealReport_LeftAlignedCellStyleProduct2") as Style;
					}
					else
					{
						(ele.Parent as DataGridCell).Style = this.FindResource("TWDealReport_LeftAlignedCellStyleProduct") as Style;
					}
				}

				FrameworkElement ele2 = this.myDataGrid.Columns[2].GetCellContent(e.Row);
				if (ele2 != null && ele2.Parent != null && ele2.Parent is DataGridCell)
				{
					if (IsCanonExclusion)
					{
						(ele2.Parent as DataGridCell).Style = this.FindResource("BuySellCellStyle2") as Style;
					}
					else
					{
						(ele2.Parent as DataGridCell).Style = this.FindResource("BuySellCellStyle") as Style;
					}
				}
				FrameworkElement ele3 = this.myDataGrid.Columns[13].GetCellContent(e.Row);
				if (ele3 != null && ele3.Parent != null && ele3.Parent is DataGridCell)
				{
					if (IsCanonExclusion)
					{
						(ele3.Parent as DataGridCell).Style = this.FindResource("TWDealReport_CenterAlignedCellStyleStrike2") as Style;
					}
					else
					{
						(ele3.Parent as DataGridCell).Style = this.FindResource("TWDealReport_CenterAlignedCellStyleStrike") as Style;
					}
				}
				FrameworkElement ele4 = this.myDataGrid.Columns[14].GetCellContent(e.Row);
				if (ele4 != null && ele4.Parent != null && ele4.Parent is DataGridCell)
				{
					if (IsCanonExclusion)
					{
						(ele4.Parent as DataGridCell).Style = this.FindResource("TWDealReport_CenterAlignedCellStyleCallPut2") as Style;
					}
					else
					{
						(ele4.Parent as DataGridCell).Style = this.FindResource("TWDealReport_CenterAlignedCellStyleCallPut") as Style;
					}
				}

				FrameworkElement ele5 = this.myDataGrid.Columns[20].GetCellContent(e.Row);
				if (ele5 != null && ele5.Parent != null && ele5.Parent is DataGridCell)
				{
					if (IsCanonExclusion)
					{
						(ele5.Parent as DataGridCell).Style = this.FindResource("TWDealReport_LeftAlignedCellStyleProductName2") as Style;
					}
					else
					{
						(ele5.Parent as DataGridCell).Style = this.FindResource("TWDealReport_LeftAlignedCellStyleProductName") as Style;
					}
				}
			}
		}

		/// <summary>
		/// Finds the row and cell that contain the element raising Loaded, then gives the cell the
		/// two-leg style when both leg symbols are set and the single-row style otherwise; an
		/// element not inside a row or cell is ignored.
		/// </summary>
		private void UpdateTwoRowCellStyle(ref object sender, ref RoutedEventArgs e, string strSingleRow, string strTwoRow)
		{
			try
			{
				ReportData dataRow = null;
				int rowIndex = -1;

				//找出所在的列
				DependencyObject findparent = (DependencyObject)e.OriginalSource;
				// rowIndex stays -1 when no row is found, which ends the method.
				while (findparent != null && !(findparent is DataGridRow))
				{
					findparent = VisualTreeHelper.GetParent(findparent);
				}
				if (findparent != null)
				{
					DataGridRow row = findparent as DataGridRow;

					if (row.DataContext is ReportData)
					{
						dataRow = row.DataContext as ReportData;
					}
					rowIndex = row.GetIndex();
				}

				if (rowIndex < 0) return;
				if (dataRow != null)
				{
					lock (dataRow)
					{
						//找出所在的儲存格
						findparent = (DependencyObject)e.OriginalSource;
						while (findparent != null && !(findparent is DataGridCell))
						{
							findparent = VisualTreeHelper.GetParent(findparent);
						}
						if (findparent == null) return;
						DataGridCell finalTouchValueReportDataGridObject = findparent as DataGridCell;
						//複式單使用兩列樣式
						if (dataRow.SymbolA != string.Empty && dataRow.SymbolB != string.Empty)
						{
							finalTouchValueReportDataGridObject.Style = this.FindResource(strTwoRow) as Style;
						}
						else
						{
							finalTouchValueReportDataGridObject.Style = this.FindResource(strSingleRow) as Style;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Each cell grid handler detaches itself first, so the style is set only on the first
		/// Loaded of that grid instance.
		/// </summary>
		private void ProductGrid_Loaded(object sender, RoutedEventArgs e)
		{
			(sender as Grid).Loaded -= ProductGrid_Loaded;
			this.UpdateTwoRowCellStyle(ref sender, ref e, "TWDealReport_LeftAlignedCellStyleProduct", "TWDealReport_LeftAlignedCellStyleProduct2");
		}

		private void BuySellGrid_Loaded(object sender, RoutedEventArgs e)
		{
			(sender as Grid).Loaded -= BuySellGrid_Loaded;
			this.UpdateTwoRowCellStyle(ref sender, ref e, "BuySellCellStyle", "BuySellCellStyle2");
		}

		private void StrikeGrid_Loaded(object sender, RoutedEventArgs e)
		{
			(sender as Grid).Loaded -= StrikeGrid_Loaded;
			this.UpdateTwoRowCellStyle(ref sender, ref e, "TWDealReport_CenterAlignedCellStyleStrike", "TWDealReport_CenterAlignedCellStyleStrike2");
		}

		private void CallPutGrid_Loaded(object sender, RoutedEventArgs e)
		{
			(sender as Grid).Loaded -= CallPutGrid_Loaded;
			this.UpdateTwoRowCellStyle(ref sender, ref e, "TWDealReport_CenterAlignedCellStyleCallPut", "TWDealReport_CenterAlignedCellStyleCallPut2");
		}

		private void ProductNameGrid_Loaded(object sender, RoutedEventArgs e)
		{
			(sender as Grid).Loaded -= ProductNameGrid_Loaded;
			this.UpdateTwoRowCellStyle(ref sender, ref e, "TWDealReport_LeftAlignedCellStyleProductName", "TWDealReport_LeftAlignedCellStyleProductName2");
		}

		/// <summary>
		/// Sorts rows by the value of one column, read through ReportData's string indexer with the
		/// column's SortMemberPath. Arrow and percent marks are removed so that values like "▲2"
		/// and "▼1.5%" compare as the numbers 2 and -1.5.
		/// </summary>
		public class SmartSorter : IComparer
		{
			private string _colName;
			public ListSortDirection _direction { get; private set; }

			public SmartSorter(ListSortDirection direction, string colName)
			{
				this._direction = direction;
				this._colName = colName;
			}

			public int Compare(object x, object y)
			{
				try
				{
					ReportData reportX = x as ReportData;
					ReportData reportY = y as ReportData;
					// A null value sorts first and an empty or "-" value sorts last, whatever the
					// direction.
					if (reportX[this._colName] == null)
					{
						return -1;
					}
					if (reportY[this._colName] == null)
					{
						return 1;
					}

					string valueX = reportX[this._colName].ToString();
					string valueY = reportY[this._colName].ToString();

					// The text after '▲' is used as is, and the text after '▼' is made negative:
					// "▼3" becomes "-3".
					if (valueX.Contains("▲"))
					{
						valueX = valueX.Split('▲')[1];
					}
					else if (valueX.Contains("▼"))
					{
						valueX = "-" + valueX.Split('▼')[1];
					}
					if (valueX.Contains("%"))
					{
						valueX = valueX.Remove(valueX.Length - 1, 1);
					}

					if (valueY.Contains("▲"))
					{
						valueY = valueY.Split('▲')[1];
					}
					else if (valueY.Contains("▼"))
					{
						valueY = "-" + valueY.Split('▼')[1];
					}
					if (valueY.Contains("%"))
					{
						valueY = valueY.Remove(valueY.Length - 1, 1);
					}

					decimal x2;
					decimal y2;
					// Values that fail to parse are left at 0, so a mix of numeric and non-numeric
					// values compares them as 0.
					bool b1 = decimal.TryParse(valueX, out x2);
					bool b2 = decimal.TryParse(valueY, out y2);

					if (valueX.Equals("-") || valueX.Equals(""))
					{
						return 1;
					}
					if (valueY.Equals("-") || valueY.Equals(""))
					{
						return -1;
					}

					// Only when neither value is a number are the strings compared, using the
					// current culture's string comparison.
					if (!b1 && !b2)
					{
						if (this._direction == ListSortDirection.Ascending)
						{
							return valueX.CompareTo(valueY);
						}

						return valueY.CompareTo(valueX);
					}

					// Descending order swaps the operands instead of negating the result.
					if (this._direction == ListSortDirection.Ascending)
					{
						return x2.CompareTo(y2);
					}

					return y2.CompareTo(x2);
				}
				catch (Exception ex)
				{
					Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
				}

				return 0;
			}
		}

		/// <summary>
		/// 欄位排序：升冪、降冪、第三次點選清除排序
		/// </summary>
		private void myDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
		{
			try
			{
				// Columns with an empty header use the grid's default sorting.
				if (e.Column.Header != null && !string.IsNullOrEmpty(e.Column.Header.ToString()))
				{
					// Handled stops the grid's own sort, so only the custom comparer orders the
					// rows.
					e.Handled = true;
					if (this.m_strSortHeader == null || !this.m_strSortHeader.Equals(e.Column.Header.ToString()))
					{
						this.m_strSortHeader = e.Column.Header.ToString();
						this.m_intSortCount = 0;
					}

					// Counts clicks on the same header; clicking another header starts again from
					// 1.
					this.m_intSortCount++;

					// The third click clears the sort and resets the count, so the cycle is
					// ascending, descending, unsorted.
					if (this.m_intSortCount == 3)
					{
						this.m_intSortCount = 0;
						this.ClearSort(sender, e.Column);
						return;
					}

					this.SmartSort(sender, e.Column);
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		private void SmartSort(object sender, DataGridColumn dataGridColumn)
		{
			try
			{
				// A column with no sort direction, or a descending one, becomes ascending; an
				// ascending one becomes descending.
				dataGridColumn.SortDirection = dataGridColumn.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;

				DataGrid dg = sender as DataGrid;
				this.m_listCollectionView = CollectionViewSource.GetDefaultView(dg.ItemsSource) as ListCollectionView;
				// Setting CustomSort on the default view of the current ItemsSource re-sorts it
				// and keeps new rows sorted; a reset assigns ItemsSource again, which may give the
				// grid a different view.
				this.m_listCollectionView.CustomSort = new SmartSorter((ListSortDirection)dataGridColumn.SortDirection, dataGridColumn.SortMemberPath);
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		private void ClearSort(object sender, DataGridColumn dataGridColumn)
		{
			try
			{
				dataGridColumn.SortDirection = null;

				DataGrid dg = sender as DataGrid;
				this.m_listCollectionView = CollectionViewSource.GetDefaultView(dg.ItemsSource) as ListCollectionView;
				// Removing the comparer brings back the collection's own order, newest first.
				this.m_listCollectionView.CustomSort = null;
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.error, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}
	}
}
