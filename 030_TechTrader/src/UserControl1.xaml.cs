using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.IO;
using MelneTec;
using ValleTix.Container;

namespace TechTrader
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        #region -- DllMethods --
        /// <summary>
        /// Writes one key/value pair under a section of an INI file through the kernel32 profile
        /// API; WriteUserSettingFile, RemoveSymbolFromUserSettingFile, btn_Lock_Click,
        /// btnDataMode_Click and TechTab_SelectionChanged all target
        /// strTechChartUserSettingFilePath with it.
        /// </summary>
        [DllImport("kernel32")]
        public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        
        /// <summary>
        /// Reads one INI value into a caller-supplied StringBuilder, copying at most size
        /// characters and falling back to def when the key is missing; LoadUserSettingFile and
        /// RemoveSymbolFromUserSettingFile use it with 4096-character buffers, so longer values
        /// come back cut short.
        /// </summary>
        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(string section,string key,
    	string def,System.Text.StringBuilder retVal, int size,string filePath);
    	
   		/// <summary>
   		/// Byte-array overload of the same read, returning the raw characters instead of a managed
   		/// string; nSize is a byte count for this ANSI entry point.
   		/// </summary>
   		[DllImport("kernel32")]
		public static extern uint GetPrivateProfileString(
		    string lpAppName,
		    string lpKeyName,
		    string lpDefault,
		    byte[] lpReturnedString,
		    uint nSize,
		    string lpFileName
		   );
		   
	    /// <summary>
	    /// Returns the integer value of an INI key, or nDefault when the key is missing.
	    /// </summary>
	    [DllImport("kernel32")]
        public static extern int GetPrivateProfileInt(
            string lpAppName, // points to section name
            string lpKeyName, // points to key name
            int nDefault, // return value if key name is not found
            string lpFileName // points to initialization filename
           );
           
		/// <summary>
		/// Replaces the whole contents of an INI section with the key=value entries in lpString;
		/// SetLastError lets a caller read the Win32 error through Marshal.GetLastWin32Error.
		/// RemoveSymbolFromUserSettingFile passes null contents for a symbol's section.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern uint WritePrivateProfileSection(string section, string lpString, string filePath);

		/// <summary>
		/// Copies every key=value entry of a section into an unmanaged buffer as null-separated
		/// strings; the return value is the number of characters copied, and GetSection turns that
		/// buffer into a managed string.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern uint GetPrivateProfileSection(string section, IntPtr retVal, uint size, string filePath);

		/// <summary>
		/// Reads a whole INI section into a 65535-byte task-memory buffer and hands the buffer and
		/// the returned count to IntPtrToString, which frees the buffer on every path, so this
		/// method must not free it again. A missing or empty section yields null.
		/// </summary>
		public string GetSection(string section,string path)
		{
		    // The same number serves as the byte allocation and as the character size passed to
		    // the ANSI API, where one character is one byte, so the two agree.
		    uint MAX_BUFFER = 65535;
			IntPtr ptrReturnValue = System.Runtime.InteropServices.Marshal.AllocCoTaskMem((int)MAX_BUFFER);
			uint bytesReturned = GetPrivateProfileSection(section, ptrReturnValue, MAX_BUFFER, path);
			return IntPtrToString(ptrReturnValue, bytesReturned);
		}
			
			
		/// <summary>
		/// Converts the section buffer into a string and owns the release of the buffer: both the
		/// empty path and the normal path call FreeCoTaskMem exactly once. Because the length is
		/// given explicitly, the null separators between entries stay inside the returned string
		/// instead of ending it at the first entry.
		/// </summary>
		private string IntPtrToString(IntPtr pReturnedString, uint bytesReturned)
		{
			// A zero count means the section is missing or has no entries; the caller gets null
			// rather than an empty string.
			if (bytesReturned == 0)
			{
				Marshal.FreeCoTaskMem(pReturnedString);
				return null;
			}
			string stringValue = Marshal.PtrToStringAnsi(pReturnedString, (int)bytesReturned).ToString();
			Marshal.FreeCoTaskMem(pReturnedString);
			return stringValue;
		}		
        #endregion
		
		#region -- member --
        /// <summary>
        /// The single popup reused for the period picker and the color pad; its m_type records
        /// which content and placement were last set, so placement is only reset when a different
        /// button opens it.
        /// </summary>
        myPopup m_Popup = new myPopup();
        /// <summary>
        /// Controller created in InitCtrl that supplies the topic names this control registers for,
        /// symbol-name lookups, default day counts and the global draw-line settings. Each chart
        /// tab also has its own controller, reached through GetMainCtrl.
        /// </summary>
        ValleTix.Controller.MultiMainControl mainControl;
        Xceed.Wpf.Toolkit.ColorCanvas colorpad = new Xceed.Wpf.Toolkit.ColorCanvas();
        /// <summary>
        /// Set on the first Loaded to the parent window or, when hosted elsewhere, the framework
        /// main window; it owns the dialogs and is used by ChangeTitle and popTechWindow, so it is
        /// null before that first load.
        /// </summary>
        Window mainWindow;
        /// <summary>
        /// Settings dialog, created on first use by btn_setting_Click; its Deactivated event runs
        /// UserControl1_Deactivated, which saves the tab state.
        /// </summary>
        myWindow m_window = null;
        TechPeriodControl m_Period = null;
        TechSettingControl m_setting = null;
        TechTypeControl m_typeCtrl = null;
        /// <summary>
        /// Boolean global setting "Order_Canvas", fetched on first load and used as a binding
        /// source.
        /// </summary>
        ValleTix.Components.Base.BaseProperty<bool> m_visible = null;
        /// <summary>
        /// Product selector dialog shared by btn_find_Click (m_dlgType 0) and btn_update_Click
        /// (m_dlgType 1); it is created once, and its embedded TechTypeControl m_typeCtrl supplies
        /// the chosen period.
        /// </summary>
        ProductSelector2.MainWindow m_newChar = null;
        /// <summary>
        /// Ticks once a second after a manual reload until the selected chart reports its data
        /// ready, then re-enables the reload button.
        /// </summary>
        private DispatcherTimer m_timerReload = null;

        /// <summary>
        /// Maps a GetSymbolMapKey(symbol, symbol2, formula) key to the docked tab showing it, so a
        /// repeated symbol selects its tab instead of opening a duplicate; entries are removed when
        /// a tab is closed or popped out, and rekeyed when a tab's symbol is replaced in place.
        /// </summary>
        Dictionary<string, TabItem> symbolTabMap = new Dictionary<string, TabItem>();
        /// <summary>
        /// Drawing-tool id to the dotted type name, taken from the line list during load;
        /// btn_drawLine_Click creates the tool class from it through reflection.
        /// </summary>
        Dictionary<int, string> mapLine = new Dictionary<int, string>();

        /// <summary>
        /// Charts of the docked tabs, kept in the same order as TechTab.Items without the trailing
        /// add tab, so techlist[TechTab.SelectedIndex] is the selected chart. Every insert, removal
        /// or reorder of tabs must update this list at the same position.
        /// </summary>
        List<TechControl> techlist = new List<TechControl>();
        /// <summary>
        /// Charts moved into their own windows by popTechWindow; they are still counted and saved
        /// by saveParam and WriteUserSettingFile, and are closed by the Unloaded cleanup.
        /// </summary>
        List<TechControl> poptechlist = new List<TechControl>();
        /// <summary>
        /// Tab taken by the last drag or header double-click; popTechWindow reads it to know which
        /// chart to move out.
        /// </summary>
        TabItem m_DragTabItem = null;
        /// <summary>
        /// Cursor built from a snapshot of the dragged chart; DragSource_GiveFeedback shows it
        /// during the drag.
        /// </summary>
        System.Windows.Input.Cursor my_cursor;
        /// <summary>
        /// Number of tabs to restore, read from the ValleTixTabCount setting, a saved chart file or
        /// the INI file.
        /// </summary>
        private int m_count = 0;
        /// <summary>
        /// Tab index to select once restoring finishes.
        /// </summary>
        private int m_tabIdx = 0;
        /// <summary>
        /// Current pointer mode: -1 after CrossButton_Click, -2 after MouseButton_Click, otherwise
        /// the id of the drawing tool last clicked; saveParam stores it as TechTradeMouseType.
        /// </summary>
        public int m_lineType = -1;
		/// <summary>
		/// Period type and interval that ChangeSymbol and subMultiSymbol parse from incoming
		/// parameters; addSymbol and subMultiSymbol compare them with an existing tab's period.
		/// </summary>
		private int m_type = (int)ValleTix.Components.TimePeriodType.MINUTE;
		private int m_interval = 1;

        /// <summary>
        /// Minute intervals offered in cboMinsType; the combo item at index i below minsList.Count
        /// means minsList[i] minutes, and the items after that stand for period type values counted
        /// from minsList.Count.
        /// </summary>
        List<int> minsList = new List<int>();
        /// <summary>
        /// Group name whose messages are treated as symbol changes in OnFrameworkMessageEx.
        /// </summary>
        string m_GroupName = "";
        /// <summary>
        /// Comma-separated per-tab minute intervals, position-aligned with m_symbolList like the
        /// other list strings below.
        /// </summary>
        string m_time_interval = "";

        /// <summary>
        /// Comma-separated tab keys; entry i lines up with entry i of the row-count, data-count,
        /// kind, exchange, time-type and interval lists, and LoadTabInfo relies on that alignment.
        /// </summary>
        string m_symbolList = "";
        string m_rowcountList = "";
        /// <summary>
        /// Comma-separated "index:parameters" entries for multi-symbol tabs, where index is the
        /// tab's position in m_symbolList.
        /// </summary>
        string m_multi_symbol = "";
        /// <summary>
        /// I4_APP_RUN parameters held until the control is loaded and the quote API is ready;
        /// TimerChangeSymbol, the QuoteConnect status message and the first Loaded replay them.
        /// </summary>
        private string[] m_msglist = null;
        /// <summary>
        /// While true, cboMinsType_SelectionChanged and btn_reset_Click do nothing, so code can set
        /// the period combo to mirror a chart without calling ChangePeriod on it.
        /// </summary>
        private bool isAddTab = false;
        /// <summary>
        /// Set once in the first Loaded; until then app-run parameters and QuoteConnect replays are
        /// deferred.
        /// </summary>
        private bool isLoad = false;
        /// <summary>
        /// Prevents a second drag from starting while DragDrop.DoDragDrop is still running.
        /// </summary>
        private bool isDragging = false;
        /// <summary>
        /// Set by TabItem_Drop when the drag ends on this tab strip; when it stays false after the
        /// drag, the tab is popped into its own window.
        /// </summary>
        private bool dropInSelf = false;
        /// <summary>
        /// Current symbol; addSymbol reads it instead of a parameter, so callers set it just before
        /// calling addSymbol.
        /// </summary>
        private string m_symbol = "";
		private string m_datacount = "";
		private string m_symbolKind = "";
		private string m_exchange = "";
		private string m_timeType = "";
		/// <summary>
		/// Disposed whenever the settings dialog deactivates.
		/// </summary>
		private FormulaCalculator formulaTool = null;
		/// <summary>
		/// Folder prefix of a chart file being loaded; addTabItem and subMultiSymbol copy it into
		/// new charts, and LoadChart_Click clears it again after restoring.
		/// </summary>
		private string s_loadPath = "";
		/// <summary>
		/// Polls every 10 ms for the conditions TimerChangeSymbol checks before it replays
		/// m_msglist.
		/// </summary>
		private DispatcherTimer m_timerChangeSymbol = null;
		private string s_reportTitle = "";
		/// <summary>
		/// Symbol that arrived before it could be shown; the first Loaded or a later QuoteConnect
		/// message adds it once its name resolves, and clears it first so it is not added twice.
		/// </summary>
		private string s_tmpSymbol = "";
		/// <summary>
		/// Marks that the first Loaded has run; later Loaded events, such as after re-docking, only
		/// restore dock mode.
		/// </summary>
		private bool m_bInitOK = false;
		/// <summary>
		/// "Y" turns on single-chart mode: incoming symbols replace the selected tab's symbol, the
		/// lock button is shown, and the add, load and save buttons and the tab header area are
		/// hidden.
		/// </summary>
		string m_sSingleMode = "N";
		/// <summary>
		/// Name of the dock layout holding this instance, learned from DockTrader_SetLayoutName
		/// when the message carries this object's hash code.
		/// </summary>
		string m_sMyLayoutName = "";
		/// <summary>
		/// Names of dock layouts currently visible, kept as a set (key equals value) and updated by
		/// DockTrader_Visible and DockTrader_Invisible.
		/// </summary>
		Dictionary<string, string> dictVisibleLayout = new Dictionary<string, string>();
		
    	/// <summary>
    	/// Path of this instance's INI settings file; while it is blank, all INI reads and writes
    	/// are skipped.
    	/// </summary>
    	public string strTechChartUserSettingFilePath = "";
    	
		/// <summary>
		/// Copy of the framework ShowMenu property: empty selects app-property persistence
		/// (saveParam / LoadTabInfo), otherwise the INI file is used.
		/// </summary>
		string m_sFrameworkShowMenu = "";
        #endregion
 
        #region -- Interface --

        /// <summary>
        /// Default constructor: after InitCtrl it asks the controller to subscribe its topics, and
        /// keeps the "I4_ChangeSymbol" group that InitCtrl set.
        /// </summary>
        public UserControl1()
        {
            InitCtrl();
            mainControl.subTopic();
        }

        /// <summary>
        /// Replaces the symbol-change group set by InitCtrl with strGroupName, or "ChangeSymbol"
        /// when it is empty, and registers for it; the "I4_ChangeSymbol" registration made by
        /// InitCtrl stays in place.
        /// </summary>
        public UserControl1(string strGroupName)
        {
            InitCtrl();
            if (string.IsNullOrEmpty(strGroupName))
            {
                m_GroupName = "ChangeSymbol";
            }
            else
            {
                m_GroupName = strGroupName;
            }
            I4Framework.Func.RegisterMessage(this, m_GroupName);
        }
        #endregion

        #region -- Member Function --
        /// <summary>
        /// Shared setup for both constructors. InitializeComponent must come first so the named
        /// XAML elements exist, then the message topics are registered and the saved tab settings
        /// are read into the list fields that LoadTabInfo consumes on first load.
        /// </summary>
        private void InitCtrl()
        {
            InitializeComponent();
            if (formulaTool == null)
            {
            	formulaTool = new FormulaCalculator();
            }
            mainControl = new ValleTix.Controller.MultiMainControl("Chart");
            I4Framework.Func.RegisterMessage(this, "I4_APP_RUN");
            m_GroupName = "I4_ChangeSymbol";
            I4Framework.Func.RegisterMessage(this, "I4_ChangeSymbol");
            I4Framework.Func.RegisterMessage(this, "i3SendTopic");
            I4Framework.Func.RegisterMessage(this, "TopicForPopWindow");
            // The status topic name comes from the controller, so its value is only known after
            // the controller has been created above.
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "RegisterMessage-"+mainControl.TC_StatusChange);
            I4Framework.Func.RegisterMessage(this, mainControl.TC_StatusChange);
            I4Framework.Func.RegisterMessage(this, "DockTrader_Visible");
            I4Framework.Func.RegisterMessage(this, "DockTrader_Invisible");
            I4Framework.Func.RegisterMessage(this, "DockTrader_PopupLayoutBegin");
            I4Framework.Func.RegisterMessage(this, "DockTrader_PopupLayoutEnd");
            I4Framework.Func.RegisterMessage(this, "DockTrader_SetLayoutName");
            I4Framework.Func.RegisterMessage(this, "DockTrader_LayoutChanging");

            this.PreviewKeyDown += new KeyEventHandler(UserControl1_PreviewKeyDown);
            this.MouseMove += new System.Windows.Input.MouseEventHandler(mouse_move);
            // Hooking the framework main window's Closing event makes the tab state save when the
            // application closes, not only when this control goes away.
            I4Framework.Prop.MainWindow.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
            
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(UserControl1_IsVisibleChanged);
            
            // TryParse leaves m_count at 0 when the stored count is not a number, which makes
            // LoadTabInfo restore nothing.
            int.TryParse(I4Framework.Func.GetAppCommonProperty("ValleTixTabCount", "0").ToString(), out m_count);
            m_symbolList = I4Framework.Func.GetAppCommonProperty("TechTradeSymbolList", "").ToString();
            m_rowcountList = I4Framework.Func.GetAppCommonProperty("TechTradeRowCountList", "").ToString();
            m_datacount= I4Framework.Func.GetAppCommonProperty("TechTradeDataCount", "").ToString();
            m_symbolKind= I4Framework.Func.GetAppCommonProperty("TechTradeSymbolKind", "").ToString();
            m_exchange= I4Framework.Func.GetAppCommonProperty("TechTradeExchange", "").ToString();
            m_timeType= I4Framework.Func.GetAppCommonProperty("TechTradeTimeType", "").ToString();
            m_time_interval = I4Framework.Func.GetAppCommonProperty("TechTradeTimeInterval", "").ToString();
            // Unlike the count above, int.Parse throws a FormatException here when the stored tab
            // index is not an integer.
            m_tabIdx = int.Parse(I4Framework.Func.GetAppCommonProperty("TechTradeTabIndex", "0").ToString());
            m_multi_symbol = I4Framework.Func.GetAppCommonProperty("TechTradeMultiSymbol", "").ToString();

            I4Framework.Func.RegisterMessage(this, mainControl.TC_OrderMsg);

            m_Popup.m_parent = this;

            // Drops on the tab strip reorder tabs; TabItem_Drop also marks the drop as local so
            // the tab is not popped out.
            TechTab.Drop += new DragEventHandler(TabItem_Drop);

            s_reportTitle = I4Framework.Func.GetResource("TechTrader.k45").ToString() + " - ";
            // Builds the period combo: items 0 to 7 are 1, 2, 3, 5, 10, 15, 30 and 60 minutes,
            // followed by one day, week and month entry. Code elsewhere picks non-minute items as
            // minsList.Count + period type value, so these extra items must stay in that order.
            minsList = new List<int>(new int[] { 1, 2, 3, 5, 10, 15, 30, 60 });
            string strMins = I4Framework.Func.GetResource("TechTrader.k17", "Mins").ToString();
            foreach (int interval in minsList)
            {
                cboMinsType.Items.Add(string.Format("{0} {1}", interval, strMins));
            }

            strMins = I4Framework.Func.GetResource("TechTrader.k18", "Day").ToString();
            cboMinsType.Items.Add(string.Format("{0} {1}",1, strMins));
            strMins = I4Framework.Func.GetResource("TechApp.UserControl1.k04", "Week").ToString(); //Week
            cboMinsType.Items.Add(string.Format("{0} {1}", 1, strMins));
            strMins = I4Framework.Func.GetResource("TechApp.UserControl1.k05", "Month").ToString(); //Month
            cboMinsType.Items.Add(string.Format("{0} {1}", 1, strMins));

            // The add tab's template must be applied before FindName can return its AddButton;
            // clicking it opens the product selector through btn_find_Click.
            tabItem_add.ApplyTemplate();
            (tabItem_add.Template.FindName("AddButton", tabItem_add) as Button).Click += new RoutedEventHandler(btn_find_Click);
            colorPicker.SelectedColorChanged += new RoutedPropertyChangedEventHandler<Color>(colorPicker_SelectedColorChanged);
            colorPicker.AvailableColors = ValleTix.TempColors.GetAvailableColorList();
            colorPicker.StandardColors = ValleTix.TempColors.GetStandardColorList();
            // The chart-list panel, the period buttons and the detail button start hidden;
            // AddValleTix_Click toggles the panel, and the first Loaded shows the tick button when
            // ShowTick is "1".
            gridChart.Visibility = Visibility.Collapsed;
            btn_VolumeType.Visibility = Visibility.Collapsed;
            btn_TickType.Visibility = Visibility.Collapsed;
            btn_weekType.Visibility = Visibility.Collapsed;
            btn_dayType.Visibility = Visibility.Collapsed;
            btn_Detail.Visibility = Visibility.Collapsed;
            // Read from the default properties instead of the common ones; only the exact value
            // "Y" counts as single mode.
            m_sSingleMode = I4Framework.Func.GetAppCommonDefaultProperty("SingleMode", "N").ToString();
            if (m_sSingleMode == "Y")
            {
            	btn_Lock.Visibility = Visibility.Visible;
            }
            else
            {
            	btn_Lock.Visibility = Visibility.Collapsed;
            }
            // Both timers are created stopped; btn_reload_Click starts the reload timer, and the
            // deferred-symbol paths start the change-symbol timer.
            m_timerReload = new DispatcherTimer();
            m_timerReload.Interval = TimeSpan.FromSeconds(1.0);
            m_timerReload.Tick += new EventHandler(TimerReload_Tick);
            m_timerChangeSymbol = new DispatcherTimer();
            m_timerChangeSymbol.Interval = TimeSpan.FromMilliseconds(10.0);
            m_timerChangeSymbol.Tick += new EventHandler(TimerChangeSymbol);
        }
        
        /// <summary>
        /// Writes one brush-valued global chart setting through the controller; the first Loaded
        /// uses it to apply a theme's nine chart colors.
        /// </summary>
        public void SetBrushCustomProperty(string strKey, string strValue)
        {
        	mainControl.TC_SetGlobalValue(ValleTix.Components.GlobalSettingType.BrushProperty, strKey, strValue);
        }
        
        /// <summary>
        /// Runs when the settings dialog loses activation: it saves with saveParam in app-property
        /// mode, or to the INI file in ShowMenu mode, then disposes the formula calculator.
        /// </summary>
        private void UserControl1_Deactivated(object sender, EventArgs e)
        {
        	if (string.IsNullOrEmpty(m_sFrameworkShowMenu))
            {
				saveParam();
            }
            else
            {
            	WriteUserSettingFile();
            }
            if (formulaTool != null)
            {
            	formulaTool.Dispose();
            }
        }
        
         /// <summary>
         /// When the control becomes hidden, closes the shared popup and hides the product selector
         /// and settings dialog so they do not stay on screen without their host.
         /// </summary>
         private void UserControl1_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        	if (!this.IsVisible)
        	{
				if (this.m_Popup.IsOpen)
				{
					this.m_Popup.IsOpen = false;
				}
				if (m_newChar != null)
				{
					m_newChar.Visibility = Visibility.Hidden;
				}
				if (m_window != null)
				{
					m_window.Visibility = Visibility.Hidden;
				}
        	}
        }
        
        
		/// <summary>
		/// Routes every framework message by group: the controller status topic, the symbol-change
		/// group or "i3SendTopic", and a switch over the remaining topic names. Any exception is
		/// caught and only its stack trace is logged, so a failing branch drops the message
		/// silently.
		/// </summary>
		public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
		{
            try
            {
                string gpName = Group as string;
                if (gpName == mainControl.TC_StatusChange)
                {
                    string strData = MsgData.ToString();
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, mainControl.TC_StatusChange + "-msg-" + strData);
                    // QuoteConnect is acted on only after the first Loaded; before that, the first
                    // Loaded itself publishes readiness and replays the deferred symbols.
                    if (strData.StartsWith("QuoteConnect"))
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "QuoteConnect:"+s_tmpSymbol);
                        if (isLoad)
                        {
                            // The topic published to announce readiness comes from the QUOTEREADY
                            // setting, defaulting to "I4Ready".
                            string sQuoteReady = I4Framework.Func.GetAppCommonProperty("QUOTEREADY", "I4Ready").ToString();
                            mainControl.PublicTopic(sQuoteReady, 0, "Ready");
                            // The parked symbol is used only when the controller can name it; it
                            // is cleared before addSymbol so a later QuoteConnect does not add it
                            // a second time.
                            if (!string.IsNullOrEmpty(s_tmpSymbol))
                            {
                            	string tmpName = GetSymbolName(s_tmpSymbol);
                            	if (!string.IsNullOrEmpty(tmpName))
                            	{
                            		m_symbol = s_tmpSymbol;
								    s_tmpSymbol = "";
                            		addSymbol(tmpName);
                            	}
                            }
                            // m_msglist is null unless I4_APP_RUN came earlier.
                            if (m_msglist != null && m_msglist.Length > 0 && mainControl.isQuoteApiConnected&& mainControl.isOnSymbolLookupUpdate)
                            {
                                ChangeSymbol(m_msglist);
                            }
                            else
                            {
                                // The timer is started even when no app-run parameters are
                                // waiting; its tick keeps returning until m_msglist is non-empty
                                // and both readiness flags are set.
                                if (!m_timerChangeSymbol.IsEnabled)
                                {
                                    m_timerChangeSymbol.Start();
                                }
                            }
                        }
                    }
				}
                else if (!string.IsNullOrEmpty(m_GroupName) && gpName == m_GroupName || gpName == "i3SendTopic")
                {
                	I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, m_GroupName+":"+gpName);
                    // Only DataObject payloads are handled; any other payload is ignored, and the
                    // INI save at the end of this branch is skipped as well.
                    TCoreAPI.DataObject obj = MsgData as TCoreAPI.DataObject;
                    if (obj != null)
                    {
                    	I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, m_GroupName+":"+obj.Symbol);
                        if (m_sSingleMode == "Y")
                        {
                        	// A symbol that is blank or contains a newline or a space is rejected,
                        	// so a payload carrying several symbols never replaces the chart.
                        	if (!string.IsNullOrWhiteSpace(obj.Symbol) && !obj.Symbol.Contains("\n") && !obj.Symbol.Contains(" "))
                        	{
                        		// A checked lock button keeps the chart on its current symbol.
                        		if (!btn_Lock.IsChecked.Value)
								{
								    // Fewer than two items means only the add tab exists, so the
								    // first chart tab is created instead of replacing one.
								    if (TechTab.Items.Count < 2)
								    {
								      	m_symbol = obj.Symbol;
							            addSymbol(obj.SecurityName);
								    }
								    else
								    {
								    	// With a tab present, the selected chart keeps its tab and
								    	// gets the new symbol; nothing happens when the symbol is
								    	// unchanged.
								    	if (obj.Symbol != m_symbol)
								    	{
								    		if (techlist.Count > 0)
								    		{
												m_symbol = obj.Symbol;	
												string sKey = ValleTix.Controller.MultiMainControl.GetSymbolMapKey(obj.Symbol, "", "");
												TabItem item2 = TechTab.SelectedItem as TabItem;
												TechControl tec = techlist[TechTab.SelectedIndex];
												string stecKey = ValleTix.Controller.MultiMainControl.GetSymbolMapKey(tec.m_symbol, tec.m_symbol2, tec.Formula);
												// The old key is removed, and the new key is removed
												// too before Add, because Dictionary.Add throws when
												// the key already exists.
												symbolTabMap.Remove(stecKey);
												symbolTabMap.Remove(sKey);
                                                symbolTabMap.Add(sKey, item2);
                                                tec.m_symbolname = GetSymbolName(m_symbol);
                                                tec.ChangeSymbol(m_symbol,"");
											}
								    	}
								    }
								}
                        	}
                        }
                        else
                        {
                            // Outside single mode a different symbol opens or selects its own tab;
                            // before the control is loaded it is parked in s_tmpSymbol and
                            // replayed later.
                            if (m_symbol != obj.Symbol && !obj.Symbol.Contains("\n") && !obj.Symbol.Contains(" "))
                            {
                            	if (this.IsLoaded)
					            {
		                            m_symbol = obj.Symbol;
		                            addSymbol(obj.SecurityName);
					            }
					            else
					            {
					            	s_tmpSymbol = obj.Symbol;
					            }
                            }
                        }
                        // Persists after every DataObject; this is a no-op unless an INI path has
                        // been set.
                        WriteUserSettingFile();
                    }
                }
                else
                {
                    switch (Group as string)
                    {
                        case "I4_APP_RUN":
                            // The payload is cast directly to string[], so any other type throws
                            // into the catch below and the message is dropped.
                            string[] parameAry = (String[])MsgData;
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, mainControl.TC_StatusChange + "-run-"+string.Join(":", parameAry));
                            // Parameters are parked and polled for unless the control is loaded
                            // and the quote API is connected and its symbol lookup has updated;
                            // only then are they applied at once.
                            if (!isLoad||!mainControl.isQuoteApiConnected || !mainControl.isOnSymbolLookupUpdate)
                            {
                                m_msglist = parameAry;
                                if (!m_timerChangeSymbol.IsEnabled)
                                {
                                    m_timerChangeSymbol.Start();
                                }
                            }
                            else
                            {
                                ChangeSymbol(parameAry);
                            }
                            break;
                        case "DockTrader_SetLayoutName":
                        	// Only the first matching name is kept. The payload is "name,hash",
                        	// and it is accepted only when hash equals this object's GetHashCode
                        	// text; for example "LayoutA,1234" is taken only by the instance whose
                        	// hash code is 1234.
                        	if (string.IsNullOrWhiteSpace(m_sMyLayoutName) && this.Parent != null && MsgData != null && MsgData is string)
							{
                        		string[] s = (MsgData as string).Split(',');
                        		if (s.Length > 1 && s[1] == this.GetHashCode().ToString())
                        		{
                        			m_sMyLayoutName = s[0];
								    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "DockTrader_SetLayoutName " + MsgData.ToString());
								    // Dock mode is switched on for every chart when the layout
								    // just named is already known to be visible, and switched off
								    // otherwise.
								    if (isLoaded2 && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
								    {
								      	foreach (var item in techlist)
										{
												var c = item.GetMainCtrl;
												if (c != null)
												{
													c.TC_DockMode(true);
												}
										}
								    }
								    else
								    {
								    	foreach (var item in techlist)
										{
												var c = item.GetMainCtrl;
												if (c != null)
												{
													c.TC_DockMode(false);
												}
										}
								    }
                        		}
							}
                            break;
                        case "DockTrader_Visible":
                        	// Without a known layout name, the control asks the framework again;
                        	// the answer comes back as DockTrader_SetLayoutName.
                        	if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        	{
	                        	// 重新載入
								I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.FrameworkMessage, null, "DockTrader_GetLayoutName");
							}
                        	if (MsgData != null && MsgData is string)
							{
								// bIsFirst stays true only when this layout name was not yet in
								// the visible set, so a repeated Visible message for the same
								// layout does not switch dock mode on again.
								bool bIsFirst = true;
								string s = MsgData as string;
								if (!string.IsNullOrWhiteSpace(s))
								{
									if (dictVisibleLayout.ContainsKey(s))
									{
										bIsFirst = false;
									}
									else
									{
										dictVisibleLayout[s] = s;
									}
								}
								
								// Dock mode changes only when the control is loaded, attached to a
								// parent and the message names this instance's own layout.
								if (isLoaded2 && this.Parent != null && s == m_sMyLayoutName)
		                        {
		                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "DockTrader_Visible " + m_sMyLayoutName);
		                            if (bIsFirst && isLoaded2 && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                                    {
                                    	foreach (var item in techlist)
										{
                                                ValleTix.Controller.MultiMainControl c = item.GetMainCtrl;
                                                if (c != null)
                                                {
                                                    c.TC_DockMode(true);
                                                }
										}
                                    }
		                        }
							}
                            break;
                        case "DockTrader_Invisible":
                        	if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        	{
	                        	// 重新載入
								I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.FrameworkMessage, null, "DockTrader_GetLayoutName");
							}
                        	if (MsgData != null && MsgData is string)
							{
								// The layout leaves the visible set before the name check, so the
								// set stays accurate even for layouts owned by other instances.
								string s = MsgData as string;
								if (!string.IsNullOrWhiteSpace(s))
								{
									dictVisibleLayout.Remove(s);
								}
								
								if (isLoaded2 && this.Parent != null && s == m_sMyLayoutName)
		                        {
		                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "DockTrader_Invisible " + m_sMyLayoutName);
		                            foreach (var item in techlist)
									{
		                                    ValleTix.Controller.MultiMainControl c = item.GetMainCtrl;
		                                    if (c != null)
		                                    {
		                                        c.TC_DockMode(false);
		                                    }
									}
		                        }
							}
                            break;
                        case "DockTrader_PopupLayoutBegin":
                        	// Marks that this instance's layout is being popped out; Loaded and
                        	// Unloaded read IsPopup to leave dock mode as it is during the move.
                        	if (MsgData != null && MsgData is string)
							{
								string s = MsgData as string;
								if (!string.IsNullOrWhiteSpace(s) && s == m_sMyLayoutName)
		                        {
		                            IsPopup = true;
		                        }
							}
                            break;
                        case "DockTrader_PopupLayoutEnd":
                            if (MsgData != null && MsgData is string)
							{
								string s = MsgData as string;
								if (!string.IsNullOrWhiteSpace(s) && s == m_sMyLayoutName)
		                        {
		                            IsPopup = false;
		                        }
							}
                            break;
                        // Unloaded converts this flag into m_nDockLayoutChanging = 1, so the next
                        // Loaded skips re-enabling dock mode once.
                        case "DockTrader_LayoutChanging":
                            IsDockLayoutChanging = true;
                            break;

                        case "TopicForPopWindow":
                            // "CloseAll" closes every open myWindow not flagged as a dialog, which
                            // covers the popped-out chart windows.
                            if (MsgData.ToString().Equals("CloseAll"))
                            {
                                foreach (Window tptech in Application.Current.Windows)
                                {
                                    if (tptech is myWindow && !((myWindow)tptech).m_isDialog)
                                    {
                                        tptech.Close();
                                    }
                                }
                            }
                            else
                            {
                                // Any other payload is a popped chart coming back: addTabItem
                                // re-docks the same TechControl, and it leaves poptechlist.
                                TechControl techControl = MsgData as TechControl;
                                if (techControl == null)
                                    return;
                                addTabItem(techControl.m_symbol, techControl);
                                poptechlist.Remove(techControl);

                                // When the returned chart is now the only chart tab, it is
                                // selected explicitly.
                                if (TechTab.Items.Count == 2)
                                {
                                    TechTab.SelectedIndex = 0;
                                }
                            }
                            break;
                        case "DockTrader_LastSymbol":
                            // A one-shot answer to DockTrader_RequestLastSymbol, sent by
                            // LoadUserSettingFile when no tabs were saved, so the registration is
                            // dropped before the payload is handled.
                            I4Framework.Func.UnRegisterMessage(this, "DockTrader_LastSymbol");
                            // 紀錄最後使用的單一商品，若本來沒有符號，而且是單一模式，則帶入最後的商品
                            if (m_sSingleMode == "Y")
                            {
                                var dataObject = MsgData as TCoreAPI.DataObject;

                                if (dataObject != null)
                                {
                                    if (!string.IsNullOrWhiteSpace(dataObject.Symbol) && !dataObject.Symbol.Contains("\n") && !dataObject.Symbol.Contains(" "))
                                    {
                                        // The last symbol is applied only while no chart tab
                                        // exists, so it never replaces a restored or user-chosen
                                        // symbol.
                                        if (TechTab.Items.Count < 2)
                                        {
                                            m_symbol = dataObject.Symbol;
                                            addSymbol(dataObject.SecurityName);
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.StackTrace);
            }
		}
		
		/// <summary>
		/// Lets code outside this class close the shared popup.
		/// </summary>
		public void HidePopup()
		{
			this.m_Popup.IsOpen = false;
		}

        /// <summary>
        /// Uses the preview event so the keys are seen before the focused child control gets them.
        /// Up, Add and OemPlus zoom the selected chart by -10; Down, Subtract and OemMinus by +10;
        /// Delete and the Left/Right arrows are forwarded to it. Each of these keys is marked
        /// handled even when there is no chart.
        /// </summary>
        private void UserControl1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Add || e.Key == Key.OemPlus)
            {
                if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
                {
                    techlist[TechTab.SelectedIndex].SetZoomInOut(-10);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Down || e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
                if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
                {
                    techlist[TechTab.SelectedIndex].SetZoomInOut(10);
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Delete)
            {
                if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
                {
                    techlist[TechTab.SelectedIndex].SetDelete();
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
                {
                    techlist[TechTab.SelectedIndex].KeyRight();
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
                {
                    techlist[TechTab.SelectedIndex].KeyLeft();
                }
                e.Handled = true;
            }
        }


        /// <summary>
        /// Saves on application close: it returns at once when the arguments are null or another
        /// handler has already cancelled the close, then saves with saveParam in app-property mode
        /// or to the INI file in ShowMenu mode.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        	if (e == null || e.Cancel)
        	{
        		return;
        	}
        	I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "MainWindow_Closing" );
			if (string.IsNullOrEmpty(m_sFrameworkShowMenu))
            {
				saveParam();
            }
            else
            {
            	WriteUserSettingFile();
            }
        }

        /// <summary>
        /// Saves every docked chart and then every popped chart into parallel comma-separated app
        /// properties, each chart adding exactly one entry with a trailing comma to each list so
        /// LoadTabInfo can read position i back. Any exception is caught and logged, and the
        /// end-of-save trace runs either way.
        /// </summary>
        private void saveParam()
        {
            try
            {
            	// The selected chart's default settings are saved first as DefaultValleTix.
            	if (techlist.Count > 0 && TechTab.SelectedIndex >= 0 && TechTab.SelectedIndex < techlist.Count)
	            {
                    string strDef = techlist[TechTab.SelectedIndex].GetDefaultValleTix();
                    if (strDef != null && strDef != "")
                    {
                        I4Framework.Func.SetAppProperty("DefaultValleTix", strDef);
                    }
                }
		
                // One is subtracted for the add tab; for example 3 chart tabs plus the add tab and
                // 2 popped charts give 2 + 4 - 1 = 5.
                int idx = poptechlist.Count + TechTab.Items.Count - 1;
                I4Framework.Func.SetAppCommonProperty("ValleTixTabCount", idx.ToString());
                I4Framework.Func.SetAppCommonProperty("TechTradeMouseType", m_lineType.ToString());
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(I4Framework.Prop.AppUsersRootPath);
                // Every .txt file directly inside the users root folder is deleted before the
                // per-chart SaveAppStatus calls below run.
                System.IO.FileInfo[] fi = di.GetFiles("*.txt");
                
                System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
                System.Text.StringBuilder strBuilder2 = new System.Text.StringBuilder();
                System.Text.StringBuilder strBuilder3 = new System.Text.StringBuilder();
                System.Text.StringBuilder strBuilder4 = new System.Text.StringBuilder();
                System.Text.StringBuilder strBuilder5 = new System.Text.StringBuilder();
                System.Text.StringBuilder strBuilder6 = new System.Text.StringBuilder();
                System.Text.StringBuilder strBuilder7 = new System.Text.StringBuilder();
                System.Text.StringBuilder strBuilder8 = new System.Text.StringBuilder();
                
                foreach (System.IO.FileInfo FileItem in fi)
                {
                    FileItem.Delete();
                }

                int i;
                // Both bounds are checked so a mismatch between tabs and charts cannot index past
                // techlist. After this loop i equals the number of docked charts saved, and the
                // popped charts continue numbering from there.
                for (i = 0; i < TechTab.Items.Count && i < techlist.Count; i++)
                {
                    TechControl tec = techlist[i];
                    if (tec != null)
                    {
                        // A chart that has never been shown may have no controller yet;
                        // SetMainControl creates one so the row count and multi-symbol parameters
                        // can be read.
                        if (tec.GetMainCtrl == null)
                        {
                            tec.SetMainControl();
                        }
                        string sKey = ValleTix.Controller.MultiMainControl.GetSymbolMapKey(tec.m_symbol, tec.m_symbol2,tec.Formula);
                        strBuilder.AppendFormat("{0},", sKey);
                        strBuilder2.AppendFormat("{0},", tec.getRowCnt());
                        strBuilder3.AppendFormat("{0},", tec.m_day_count_minK);
                        strBuilder4.AppendFormat("{0},", tec.m_symbolKind);
                        strBuilder5.AppendFormat("{0},", tec.m_exchange);
                        strBuilder6.AppendFormat("{0},", tec.m_type);
                        strBuilder7.AppendFormat("{0},", tec.m_minute_interval);
                        if (tec.m_isMultiSymbol == true)
                        {
                            // Multi-symbol entries carry the chart's position i, which LoadTabInfo
                            // matches against the same position in TechTradeSymbolList.
                            strBuilder8.AppendFormat("{0}:{1},", i, tec.GetMultiParam());
                        }
                        tec.SaveAppStatus(i);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "MainWindow_Closing-save:"+sKey);
                    }
                }

                foreach (TechControl tec in poptechlist)
                {
                    if (tec != null)
                    {
                        if (tec.GetMainCtrl == null)
                        {
                            tec.SetMainControl();
                        }
                        string sKey= ValleTix.Controller.MultiMainControl.GetSymbolMapKey(tec.m_symbol, tec.m_symbol2, tec.Formula);
                        strBuilder.AppendFormat("{0},", sKey);
                        strBuilder2.AppendFormat("{0},", tec.getRowCnt());
                        strBuilder3.AppendFormat("{0},", tec.m_day_count_minK);
                        strBuilder4.AppendFormat("{0},", tec.m_symbolKind);
                        strBuilder5.AppendFormat("{0},", tec.m_exchange);
                        strBuilder6.AppendFormat("{0},", tec.m_type);
                        strBuilder7.AppendFormat("{0},", tec.m_minute_interval);
                        if (tec.m_isMultiSymbol == true)
                        {
                            // Popped charts use the running i, so with 3 docked charts the first
                            // popped chart is saved as position 3 in every list and in
                            // SaveAppStatus.
                            strBuilder8.AppendFormat("{0}:{1},", i, tec.GetMultiParam());
                        }
                        tec.SaveAppStatus(i);
                        i++;
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "MainWindow_Closing-save2:" + sKey);
                    }
                }
                I4Framework.Func.SetAppCommonProperty("TechTradeSymbolList", strBuilder.ToString());
                I4Framework.Func.SetAppCommonProperty("TechTradeRowCountList", strBuilder2.ToString());
                I4Framework.Func.SetAppCommonProperty("TechTradeDataCount", strBuilder3.ToString());
				I4Framework.Func.SetAppCommonProperty("TechTradeSymbolKind", strBuilder4.ToString());
				I4Framework.Func.SetAppCommonProperty("TechTradeExchange", strBuilder5.ToString());
				I4Framework.Func.SetAppCommonProperty("TechTradeTimeType", strBuilder6.ToString());
				I4Framework.Func.SetAppCommonProperty("TechTradeTimeInterval", strBuilder7.ToString());
				I4Framework.Func.SetAppCommonProperty("TechTradeTabIndex", TechTab.SelectedIndex.ToString());
                I4Framework.Func.SetAppCommonProperty("TechTradeMultiSymbol", strBuilder8.ToString());
                // The draw-line color is stored as the prefix "4:" followed by the color's string
                // form.
                string strLineColor = "4:"+this.colorPicker.SelectedColor.ToString();
            	I4Framework.Func.SetAppCommonProperty("DrawLineColor", strLineColor);
                // The selected chart's detail settings are saved by loading them into a
                // TechSettingControl and calling its saveValue.
                if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
                {
                    if (m_setting == null)
                    {
                        m_setting = new TechSettingControl();
                    }
                    if (techlist.Count > TechTab.SelectedIndex)
                    {
                        m_setting.loadValue(techlist[TechTab.SelectedIndex]);
                        m_setting.saveValue();
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.StackTrace);
            }
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "saveParam-End");

        }
		
		
		#region -- subMultiSymbol --

        /// <summary>
        /// Opens or selects a tab for a two-symbol formula chart described by '&amp;'-separated
        /// fields: field 1 is the formula, field 4 the period flag, field 5 the interval, and
        /// fields 6 and 7 the two symbols. Lists of 10 or more fields are ignored, and a list
        /// shorter than 8 throws IndexOutOfRangeException to the caller's catch.
        /// </summary>
        private void subMultiSymbol(string[] slist)
        {
            TechControl tec = null;
            TabItem item = null;
            if (slist.Length < 10)
            {
                string strSymbol1 = slist[6];
                string strSymbol2 = slist[7];
                
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "subMultiSymbol "+ strSymbol1+ " "+strSymbol2);
                
                // Both symbols are required; an empty one ends the call without touching any tab.
                if (strSymbol1 == "" || strSymbol2 == "")
                {
                    return;
                }
                // Commas are stripped from the formula, and the stripped form is what goes into
                // the map key and the tab text.
                string formula = slist[1].Replace(",", "");
                // Only "m" means minutes. TryParse turns a non-number into 0, and the clamp then
                // gives 1 minute: "5" stays 5, "x" becomes 1. Any other flag means tick data with
                // interval 0.
                if (slist[4].Equals("m"))
                {
                    m_type = (int)ValleTix.Components.TimePeriodType.MINUTE;
                    m_interval = 1;
                    int.TryParse(slist[5], out m_interval);
                    if (m_interval < 1)
                    {
                        m_interval = 1;
                    }
                }
                else
                {
                    m_type = (int)ValleTix.Components.TimePeriodType.TICK;
                    m_interval = 0;
                }
                string sKey = ValleTix.Controller.MultiMainControl.GetSymbolMapKey(strSymbol1, strSymbol2, formula);
                // An existing tab for the same pair and formula is selected instead of building a
                // second one.
                if (symbolTabMap.ContainsKey(sKey))
                {
                    TechTab.SelectedItem = symbolTabMap[sKey];
                    TechControl t = techlist[TechTab.SelectedIndex];
                    // && binds tighter than ||, so this reads: the type differs, or both are
                    // minutes with a different interval.
                    if (t.m_type != m_type || m_type == (int)ValleTix.Components.TimePeriodType.MINUTE && t.m_minute_interval != m_interval)
                    {
                        if (m_type == (int)ValleTix.Components.TimePeriodType.MINUTE)
                        {
                            // With isAddTab false here, this combo change runs
                            // cboMinsType_SelectionChanged, which applies the period to the
                            // selected chart. IndexOf gives -1 for an interval not in minsList,
                            // for example 4, which clears the combo instead.
                            cboMinsType.SelectedIndex = minsList.IndexOf(m_interval);
                        }
                        else
                        {
                            cboMinsType.SelectedIndex = minsList.Count + m_type;
                        }
                    }
                }
                else
                {
                    // Suppresses cboMinsType_SelectionChanged while the new tab's period is
                    // mirrored into the combo.
                    isAddTab = true;
                    item = new TabItem();
                    TextBlock bk = new TextBlock();
                    bk.Foreground = System.Windows.Media.Brushes.WhiteSmoke;
                    item.Header = bk;
                    item.AllowDrop = true;
                    item.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(TabItem_PreviewMouseMove);
                    item.MouseDoubleClick += new MouseButtonEventHandler(tabItem_MouseDoubleClick);
                    // The selected chart's defaults are stored as DefaultValleTix before the new
                    // chart is constructed.
                    if (techlist.Count > 0 && TechTab.SelectedIndex >= 0 && TechTab.SelectedIndex < techlist.Count)
                    {
                        string strDef = techlist[TechTab.SelectedIndex].GetDefaultValleTix();
                        if (strDef != null && strDef != "")
                        {
                            I4Framework.Func.SetAppProperty("DefaultValleTix", strDef);
                        }
                    }
                    tec = new TechControl();
                    tec.m_isMultiSymbol = true;
                        tec.m_symbol = strSymbol1;
                        tec.m_symbol2 = strSymbol2;
                        tec.m_symbolNmae2 = GetSymbolName(strSymbol2);
                        tec.SetOprate(formula);
                        tec.m_Fileindex = TechTab.Items.Count;
                        tec.s_loadPath = s_loadPath;
                        // The chart is added to techlist before its tab is inserted, so
                        // TechTab_SelectionChanged finds a matching chart if the insert changes
                        // the selection. Inserting at Count - 1 keeps the add tab last.
                        techlist.Add(tec);
                        TechTab.Items.Insert(TechTab.Items.Count - 1, item);
                        symbolTabMap.Remove(sKey);
                        symbolTabMap.Add(sKey, item);
                        m_symbol = strSymbol1;
                        string strTemp = "";
                        string strTemp1 = "";
                        if (!string.IsNullOrEmpty(tec.Formula))
                        {
                            strTemp = strTemp + tec.Formula + " ";
                            strTemp1 = strTemp1 + tec.Formula + " ";
                        }
                        strTemp = strTemp + ValleTix.Controller.MultiMainControl.TC_getShowSymbol(tec.m_symbol);
                        strTemp1 = strTemp1 + GetSymbolName(tec.m_symbol);
                        if (!string.IsNullOrEmpty(tec.m_symbol2))
                        {
                            strTemp = strTemp + " - " + ValleTix.Controller.MultiMainControl.TC_getShowSymbol(tec.m_symbol2);
                            strTemp1 = strTemp1 + " - " + GetSymbolName(tec.m_symbol2);
                        }
                        tec.m_symbolname = strTemp1;
                        bk.Text = strTemp;
                        bk.ToolTip = bk.Text;
                        // Content, close-tab style and close-button wiring run later at Background
                        // priority, once the current work on the dispatcher is done; the button
                        // exists only after ApplyTemplate. item.Tag and the button's Tag point at
                        // each other, which btn_close_Click and LoadChart_Click rely on.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)(() =>
                        {
                            try
                            {
                                tec.m_parent = this;
                                item.Content = tec;
                                item.Style = I4Framework.Func.GetResource("CloseTabItemStyle") as Style;
                                item.ApplyTemplate();
                                Button btn_grid = item.Template.FindName("CloseButton", item) as Button;
                                if (btn_grid != null)
                                {
                                    btn_grid.Click += new RoutedEventHandler(btn_close_Click);
                                    item.Tag = btn_grid;
                                    btn_grid.Tag = item;
                                }
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.StackTrace);
                            }
                        }));
                        // Non-minute periods map to combo index minsList.Count + type, the inverse
                        // of cboMinsType_SelectionChanged.
                        if (m_type == (int)ValleTix.Components.TimePeriodType.MINUTE)
                        {
                            cboMinsType.SelectedIndex = minsList.IndexOf(m_interval);
                        }
                        else
                        {
                            cboMinsType.SelectedIndex = minsList.Count + m_type;
                        }
                        // Count - 2 is the new tab, just before the add tab. Changing the
                        // selection runs TechTab_SelectionChanged, which itself sets isAddTab and
                        // leaves it false.
                        TechTab.SelectedIndex = TechTab.Items.Count - 2;
                        ChangeTitle();
                        isAddTab = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Inserts a docked tab before the add tab and returns its chart so callers can set more
        /// fields. With tc null a new TechControl is built for symbol; with tc given, as when a
        /// popped chart returns, that chart is reused and its own symbols and formula form the map
        /// key. Content and close button are wired later on the dispatcher.
        /// </summary>
        private TechControl addTabItem(string symbol, TechControl tc = null)
        {
            TabItem item = new TabItem();
            TextBlock bk = new TextBlock();
            bk.Foreground = System.Windows.Media.Brushes.WhiteSmoke;
            bk.Text = ValleTix.Controller.MultiMainControl.TC_getShowSymbol(symbol);
            bk.ToolTip = bk.Text;
            item.Header = bk;
            item.AllowDrop = true;
            item.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(TabItem_PreviewMouseMove);
            // Each left click on the header text reaches tabItem_MouseDoubleClick, which acts only
            // when ClickCount is at least 2; bk.Tag lets it find the TabItem.
            bk.MouseLeftButtonDown += new MouseButtonEventHandler(tabItem_MouseDoubleClick);
            bk.Tag = item;
            
            string strMulti = "";
            if(tc == null)
            {
            	
            	// The selected chart's defaults are stored as DefaultValleTix before the new chart
            	// is constructed.
            	if (techlist.Count > 0 && TechTab.SelectedIndex >= 0 && TechTab.SelectedIndex < techlist.Count)
                {
                    string strDef = techlist[TechTab.SelectedIndex].GetDefaultValleTix();
                    if (strDef != null && strDef != "")
                    {
                        I4Framework.Func.SetAppProperty("DefaultValleTix", strDef);
                    }
                }
            	tc = new TechControl();
             	tc.m_symbol = symbol;
	                // Count - 1 is the position the new tab will take, just before the add tab.
	                tc.m_Fileindex = TechTab.Items.Count - 1;
	            tc.s_loadPath = s_loadPath;
	            strMulti = ValleTix.Controller.MultiMainControl.GetSymbolMapKey(symbol, "", "");
            }
            // Added before the tab is inserted, so techlist stays aligned with TechTab.Items when
            // the selection changes.
            techlist.Add(tc);
            
           
            string sKey = ValleTix.Controller.MultiMainControl.GetSymbolMapKey(tc.m_symbol, tc.m_symbol2, tc.Formula);
            // Remove first, because Dictionary.Add throws on a key that is already present.
            symbolTabMap.Remove(sKey);
            symbolTabMap.Add(sKey, item);
            TechTab.Items.Insert(TechTab.Items.Count - 1, item);
            string strTemp = "";
            string strTemp1 = "";
            if (!string.IsNullOrEmpty(tc.Formula))
            {
                strTemp = strTemp + tc.Formula + " ";
                strTemp1 = strTemp1 + tc.Formula + " ";
            }
			strTemp = strTemp + ValleTix.Controller.MultiMainControl.TC_getShowSymbol(tc.m_symbol);
            strTemp1 = strTemp1 + GetSymbolName(tc.m_symbol);
            if (!string.IsNullOrEmpty(tc.m_symbol2))
            {
                strTemp = strTemp + " - " + ValleTix.Controller.MultiMainControl.TC_getShowSymbol(tc.m_symbol2);
                strTemp1 = strTemp1 + " - " + GetSymbolName(tc.m_symbol2);
            }
            tc.m_symbolname = strTemp1;
            bk.Text = strTemp;
            bk.ToolTip = bk.Text;
            // Content, style and close button are set up at Background priority, after the current
            // dispatcher work; item.Tag and the button's Tag point at each other for
            // btn_close_Click.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)(() =>
            {
                try
                {
                    tc.m_parent = this;
                    item.Content = tc;
                    item.Style = I4Framework.Func.GetResource("CloseTabItemStyle") as Style;
                    item.ApplyTemplate();
                    Button btn_grid = item.Template.FindName("CloseButton", item) as Button;
                    if (btn_grid != null)
                    {
                        btn_grid.Click += new RoutedEventHandler(btn_close_Click);
                        item.Tag = btn_grid;
                        btn_grid.Tag = item;
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.StackTrace);
                }
            }));
            return tc;
        }

        /// <summary>
        /// Shows m_symbol, which the caller sets just before the call; the sName parameter is not
        /// read. A popped window already showing the symbol is activated. Otherwise an existing tab
        /// is selected, or a new tab is created. Nothing happens when m_symbol is blank.
        /// </summary>
        private void addSymbol(string sName)
        {
            if (!string.IsNullOrWhiteSpace(m_symbol))
            {
                string sKey = ValleTix.Controller.MultiMainControl.GetSymbolMapKey(m_symbol, "", "");
                bool isOriMain=false;
                foreach (TechControl chkmain in poptechlist)
                {
                	// Only popped single-symbol charts count; a popped chart's m_symbol is
                	// compared with the map key built from m_symbol.
                	if(chkmain != null && chkmain.m_symbol == sKey && string.IsNullOrEmpty(chkmain.m_symbol2))
                	{
                		isOriMain = true;
                		this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                        {
                            try
                            {
                            	// Walks up from the chart through Grid, Grid, UserControl and Grid
                            	// to its Window; any other parent layout makes a cast return null,
                            	// and the resulting exception is caught and logged.
                            	System.Windows.Window chkWin = ((((chkmain.Parent as Grid).Parent as Grid).Parent as UserControl).Parent as Grid).Parent as Window;
                            	chkWin.Activate();
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.StackTrace);
                            }
                        }));
                		break;
                	}
                }
                if(!isOriMain)
                {
	                if (symbolTabMap.ContainsKey(sKey))
	                {
	                    // Selecting a tab runs TechTab_SelectionChanged. A period that differs
	                    // from the tab's is then pushed through the combo, which applies it
	                    // because isAddTab is false here.
	                    TechTab.SelectedItem = symbolTabMap[sKey];
	                    TechControl t = techlist[TechTab.SelectedIndex];
	                    if (t.m_type != m_type || m_type == (int)ValleTix.Components.TimePeriodType.MINUTE && t.m_minute_interval != m_interval)
	                    {
	                        if (m_type == (int)ValleTix.Components.TimePeriodType.MINUTE)
	                        {
	                            cboMinsType.SelectedIndex = minsList.IndexOf(m_interval);
	                        }
	                        else
	                        {
	                            cboMinsType.SelectedIndex = minsList.Count + m_type;
	                        }
	                    }
	                }
	                else
	                {
	                    // During creation isAddTab suppresses the combo handler, so the new chart
	                    // keeps its own period settings.
	                    isAddTab = true;
	                    addTabItem(m_symbol, null);
	                    TechTab.SelectedIndex = TechTab.Items.Count - 2;
	                    ChangeTitle();
	                    // The default-days value computed here only feeds the trace message below.
	                    int defaultDays = 3;
						if (m_type == (int)ValleTix.Components.TimePeriodType.MINUTE)
		                {
		                    defaultDays = mainControl.getDefaultDays(m_type, m_interval);
		                    // For minute periods the combo is set to the 1-minute item whatever
		                    // m_interval is; for other types it is set to minsList.Count + type.
		                    cboMinsType.SelectedIndex = minsList.IndexOf(1);
		                }
		                else
		                {
		                    defaultDays = mainControl.getDefaultDays(m_type, m_interval);
		                    cboMinsType.SelectedIndex = minsList.Count + m_type;
		                }
		                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "addSymbol:AddTab:"+m_symbol+":type:"+m_type.ToString()+":days:"+defaultDays.ToString());
	                    isAddTab = false;
	                    TechTab.Focus();
	                }
                }
                
            }
        }

        /// <summary>
        /// Applies app-run parameters. "_" entries are removed first, then the fourth remaining
        /// entry is split on '&amp;'. "#1" as the first part means a two-symbol chart for
        /// subMultiSymbol; otherwise "SYM&amp;m&amp;5" means 5 minutes and "SYM&amp;t" means tick
        /// data. A lone "SYM" with no '&amp;' changes nothing. Fewer than four entries are ignored,
        /// and exceptions are logged.
        /// </summary>
        private void ChangeSymbol(string[] paramAry)
        {
        	try
        	{
	            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "ChangeSymbol called:"+string.Join("",paramAry));
	            List<string> tempParamList = new List<string>();
	           	foreach(string tempStr in paramAry)
   				{
   					if(tempStr != "_")
   					{
   						tempParamList.Add(tempStr);
   					}
   				}
   				paramAry = tempParamList.ToArray();
	            if (paramAry.Length > 3)
	            {
	                string[] sList = paramAry[3].Split('&');
	                string symbol = sList[0];
	                {
	                    // The period is reset to 1 minute before parsing, so subMultiSymbol and
	                    // addSymbol never see a value left from an earlier call.
	                    m_type = (int)ValleTix.Components.TimePeriodType.MINUTE;
	                    m_interval = 1;
	                    if (symbol == "#1")
	                    {
	                        subMultiSymbol(sList);
	                    }
	                    else if (sList.Length > 1)
	                    {
	                        if (sList[1].Equals("m"))
	                        {
	                            m_type = (int)ValleTix.Components.TimePeriodType.MINUTE;
	                            m_interval = 1;
	                            // The interval is read only when exactly three parts are present;
	                            // TryParse failure gives 0, which the clamp turns into 1.
	                            if (sList.Length == 3)
	                            {
	                                int.TryParse(sList[2], out m_interval);
	                                if (m_interval < 1)
	                                {
	                                    m_interval = 1;
	                                }
	                            }
	                        }
	                        else
	                        {
	                            m_type = (int)ValleTix.Components.TimePeriodType.TICK;
	                            m_interval = 0;
	                        }
	                        if (symbol != "")
	                        {
	                            // Before the control is loaded the symbol is parked in
	                            // s_tmpSymbol. If the quote API is already ready it is parked only
	                            // when its name resolves; if not, it is parked unconditionally for
	                            // Loaded or QuoteConnect to retry.
	                            if (this.IsLoaded)
	                            {
		                            m_symbol = symbol;
		                            string sName = GetSymbolName(symbol);
		                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "ChangeSymbol:IsLoaded:"+symbol+":"+sName);
		                            addSymbol(sName);
	                            }
	                            else
	                            {
	                            	if (mainControl.isQuoteApiConnected && mainControl.isOnSymbolLookupUpdate)
	                            	{
	                            		if (!string.IsNullOrEmpty(GetSymbolName(symbol)))
	                            		{
	                            			s_tmpSymbol = symbol;
	                            		}
	                            		I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "ChangeSymbol:QuoteApi Ready:"+s_tmpSymbol);
	                            	}
	                            	else
	                            	{
	                            		s_tmpSymbol = symbol;
	                            		I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "ChangeSymbol:QuoteApi Not Ready:"+s_tmpSymbol);
	                            	}
	                            }
	                        }
	                    }
	                }
	            }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }


        }



        /// <summary>
        /// Rebuilds tabs from the comma-separated app-property lists. Entry i of the symbol list is
        /// either a map key containing ';' for a two-symbol chart, "symbol:name", or a plain
        /// symbol. Each per-field list is applied only when it has at least m_count entries. Tab
        /// creation is suppressed for the period combo while isAddTab is set.
        /// </summary>
        private void LoadTabInfo()
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "Do LoadTabInfo");
            string[] symbolList = m_symbolList.Split(',');
            string[] rowcntList = m_rowcountList.Split(',');
            string[] datacntList = m_datacount.Split(',');
            string[] symbolKindList = m_symbolKind.Split(',');
            string[] exchangeList = m_exchange.Split(',');
            string[] typeList = m_timeType.Split(',');
            string[] mtypeList = m_time_interval.Split(',');
            string[] multiList = m_multi_symbol.Split(',');
            if (m_count > 0)
            {
                isAddTab = true;

                Dictionary<string, string> dm = new Dictionary<string, string>();

                // Multi-symbol parameters are indexed by list position; Dictionary.Add throws on a
                // repeated position, and this loop sits outside the try below, so that exception
                // reaches the caller.
                for (int i = 0; i < multiList.Length; i++)
                {
                    string[] s = multiList[i].Split(':');
                    if (s.Length == 2)
                    {
                        dm.Add(s[0], s[1]);
                    }
                }
                try
                {
                    // Blank entries are skipped but still use up one of the m_count slots.
                    for (int i = 0; i < m_count && i < symbolList.Length; i++)
                    {
                    	if (!string.IsNullOrWhiteSpace(symbolList[i]))
                    	{
		                    TechControl tec = null;
		                    string[] symbolPair=symbolList[i].Split(':');
		                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "TabInfo:"+symbolPair[0]);
		                    // The part before ':' is the map key; an entry already open just
		                    // selects its tab, and the saved fields are applied to that chart.
		                    if (!symbolTabMap.ContainsKey(symbolPair[0]))
		                    {
		                        if (symbolList[i].Split(';').Length > 1)
		                        {
		                            string sTemp;
		                            // If no multi-symbol entry has position i, sTemp stays null
		                            // and Split throws; the catch below logs it and the restore
		                            // stops at that entry.
		                            dm.TryGetValue(i.ToString(), out sTemp);
		                            string[] ss = sTemp.Split('&');
		                            subMultiSymbol(ss);
		                            // subMultiSymbol appends its chart to techlist, so the last
		                            // element is the chart just created.
		                            tec = techlist[techlist.Count - 1];
		                        }
		                        else if (symbolPair.Length>1)
		                        {
		                            tec = addTabItem(symbolPair[0], null);
		                            tec.ChangeSymbol(symbolPair[0],symbolPair[1]);
		                        }
		                        else
		                        {
		                            tec = addTabItem(symbolList[i], null);
		                            tec.ChangeSymbol(symbolList[i],GetSymbolName(symbolList[i]));
		                        }
		                    }
		                    else
		                    {
		                        // 存在者則跳到該Tab
		                        TechTab.SelectedItem = symbolTabMap[symbolPair[0]];
		                        tec = techlist[TechTab.SelectedIndex];
		                    }

		                    // Lists are written with a trailing comma, so N entries split into N +
		                    // 1 elements; "7,7," gives 3 elements, which passes for m_count 2.
		                    if (datacntList.Length >= m_count)
		                    {
		                        if (!string.IsNullOrEmpty(datacntList[i]))
		                        {
		                            tec.m_day_count_minK = int.Parse(datacntList[i]);
		                            tec.m_user_days = tec.m_day_count_minK;
		                        }
		                    }

		                    if (symbolKindList.Length >= m_count)
		                    {
		                        if (!string.IsNullOrEmpty(symbolKindList[i]))
		                        {
		                            tec.m_symbolKind = symbolKindList[i];
		                        }
		                    }
		                    if (exchangeList.Length >= m_count)
		                    {
		                        if (!string.IsNullOrEmpty(exchangeList[i]))
		                        {
		                            tec.m_exchange = exchangeList[i];
		                        }
		                    }
		                    if (typeList.Length >= m_count)
		                    {
		                        if (!string.IsNullOrEmpty(typeList[i]))
		                        {
		                            tec.m_type = int.Parse(typeList[i]);
		                            tec.m_user_type = tec.m_type;
		                        }
		                    }

		                    if (mtypeList.Length >= m_count)
		                    {
		                        if (!string.IsNullOrEmpty(mtypeList[i]))
		                        {
		                            // TimeType must be applied before this step, because the
		                            // interval is kept only for minute charts: stored values below
		                            // 1 become 1, and non-minute charts get interval 0.
		                            if (tec.m_type == (int)ValleTix.Components.TimePeriodType.MINUTE)
		                            {
		                                tec.m_minute_interval = int.Parse(mtypeList[i]);
		                                if (tec.m_minute_interval < 1)
		                                {
		                                    tec.m_minute_interval = 1;
		                                }
		                                tec.m_user_mins = tec.m_minute_interval;
		                            }
		                            else
		                            {
		                                tec.m_minute_interval = 0;
		                                tec.m_user_mins = 0;
		                            }
		                        }
		                    }
		                    if (tec != null)
		                    {
		                        // The row count list has no length check, and int.Parse throws on
		                        // a missing or empty entry, which the catch logs and which ends
		                        // the restore loop.
		                        tec.m_rowcnt = int.Parse(rowcntList[i]);
		                    }
                    	}
                    }
                }
                catch (Exception w)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, w.StackTrace);
                }

                // The saved tab is selected when it is not already selected and is a chart tab;
                // (m_tabIdx + 1) < Count leaves out the add tab. When the selection does not
                // change, TechTab_SelectionChanged will not fire, so the combo is synced directly
                // below.
                if (TechTab.SelectedIndex != m_tabIdx && (m_tabIdx + 1) < TechTab.Items.Count)
                {
                    TechTab.SelectedIndex = m_tabIdx;
                }
                else
                {
                    if (m_tabIdx != -1)
                    {
                        TechControl tec =techlist[m_tabIdx];
                        if (tec.m_type == (int)ValleTix.Components.TimePeriodType.MINUTE)
                        {
                            cboMinsType.SelectedIndex = minsList.IndexOf(tec.m_minute_interval);
                        }
                        else
                        {
                            cboMinsType.SelectedIndex = minsList.Count + tec.m_type;
                        }
                    }
                }
                isAddTab = false;
            }
        }

        /// <summary>
        /// Returns an empty string for a null or empty symbol without asking the controller.
        /// </summary>
        private string GetSymbolName(string symbol)
        {
            if (!string.IsNullOrEmpty(symbol))
            {
                return mainControl.TC_GetSymbolName(symbol);
            }
            return "";
        }

        /// <summary>
        /// Swaps the image named "Image" in a radio button's template; it does nothing when the
        /// template has no such element.
        /// </summary>
        private void ChangeImage(System.Windows.Controls.RadioButton ctrl, string imageName)
        {
            Image image = ctrl.Template.FindName("Image", ctrl) as Image;
            if (image != null)
            {
                image.Source = I4Framework.Func.GetBitmapImage(ctrl, imageName);
            }
        }

        /// <summary>
        /// Only when the control sits directly in a Window: the title keeps everything up to the
        /// first '-' plus one more character, then gets the trimmed string form of the selected
        /// tab's header. For "Chart - OLD", IndexOf gives 6, so "Chart - " is kept.
        /// </summary>
        private void ChangeTitle()
        {
            if (this.Parent is System.Windows.Window)
            {
                TabItem item = (TabItem)TechTab.SelectedItem;
                string title = mainWindow.Title;
                title = title.Substring(0, title.IndexOf("-") + 2) + item.Header.ToString().Trim();
                mainWindow.Title = title;
            }
        }

        /// <summary>
        /// Builds a binding to the global settings row that picks the up color when val &gt; open,
        /// the down color when val &lt; open, and the par color when they are equal; for example
        /// open 100 and val 105 bind ChartUpColor.
        /// </summary>
        private System.Windows.Data.Binding GetUpDnColor(long open, long val)
        {
            System.Windows.Data.Binding b1 = new System.Windows.Data.Binding();
            b1.Source = mainControl.TC_GlobalSetDB;
            if (val > open)
            {
                b1.Path = new PropertyPath(ValleTix.Components.GlobalSettingKey.ChartUpColor.ToString());
            }
            else if (val < open)
            {
                b1.Path = new PropertyPath(ValleTix.Components.GlobalSettingKey.ChartDnColor.ToString());
            }
            else
            {
                b1.Path = new PropertyPath(ValleTix.Components.GlobalSettingKey.ChartParColor.ToString());
            }
            return b1;
        }

        /// <summary>
        /// Binds the text block to a field of the selected chart's real-time data; a converter gets
        /// that chart's controller as its parameter. It needs a selected chart tab whose controller
        /// exists.
        /// </summary>
        private void TextBinding(TextBlock tb, string strName, System.Windows.Data.IValueConverter conver = null)
        {
            System.Windows.Data.Binding b1 = new System.Windows.Data.Binding(strName);
            b1.Source = techlist[TechTab.SelectedIndex].GetMainCtrl.TC_RealTimeDB;
            if (conver != null)
            {
                b1.Converter = conver;
                b1.ConverterParameter = techlist[TechTab.SelectedIndex].GetMainCtrl;
            }
            tb.SetBinding(TextBlock.TextProperty, b1);
        }

        /// <summary>
        /// Builds one drawing-tool radio button from [id, image file, type name, tooltip resource
        /// key]. Ids of zero or below are ignored, and parse or resource errors are logged. The
        /// button's template shows the image and, while checked, a variant with "2" before the
        /// extension: "line.png" becomes "line2.png", but only when the name has exactly one dot.
        /// </summary>
        private void AddDrawButton(string[] content)
        {
            try
            {
                System.Windows.Controls.RadioButton btn = new System.Windows.Controls.RadioButton();

                int j = int.Parse(content[0]);
                if (j > 0)
                {
                    btn.Tag = j;
                    btn.Style = I4Framework.Func.GetResource("TechTrader.CommandToggleButton") as Style;
                    btn.Click += new RoutedEventHandler(btn_drawLine_Click);
                    ControlTemplate tmp = new ControlTemplate();

                    FrameworkElementFactory contFactory = new FrameworkElementFactory(typeof(Grid));
                    FrameworkElementFactory content1 = new FrameworkElementFactory(typeof(Image));
                    content1.Name = "Image";
                    content1.SetValue(Image.WidthProperty, 30.0);
                    content1.SetValue(Image.HeightProperty, 30.0);
                    content1.SetValue(Image.SourceProperty, I4Framework.Func.GetBitmapImage(this, content[1]));
                    content1.SetValue(Image.CursorProperty, Cursors.Hand);
                    contFactory.AppendChild(content1);
                    Trigger trg = new Trigger();
                    trg.Property = RadioButton.IsCheckedProperty;
                    trg.Value = true;
                    Setter sett = new Setter();
                    sett.TargetName = "Image";
                    sett.Property = Image.SourceProperty;
                    string[] sa = content[1].Split('.');
                    if (sa.Length == 2)
                    {
                        sett.Value = I4Framework.Func.GetBitmapImage(this, sa[0] + "2" + "." + sa[1]);
                    }
                    else
                    {
                        sett.Value = I4Framework.Func.GetBitmapImage(this, content[1]);
                    }
                    trg.Setters.Add(sett);
                    tmp.Triggers.Add(trg);
                    tmp.TargetType = typeof(RadioButton);
                    tmp.VisualTree = contFactory;
                    btn.Template = tmp;
                    btn.ToolTip = I4Framework.Func.GetResource(content[3]).ToString();
                    // A shared GroupName lets only one drawing tool be checked at a time.
                    btn.GroupName = "groupMouse";
                    btn.Margin = new System.Windows.Thickness(0, 0, 3, 0);
                    // The indexer overwrites any earlier type name for the same id instead of
                    // throwing.
                    mapLine[j] = content[2];
                    drawPanel.Children.Add(btn);
                }
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, e.StackTrace);
            }
        }

        /// <summary>
        /// 關閉該副選單
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // The close button's Tag holds its TabItem, set when the tab was created.
            Button tmp = sender as Button;
            if (tmp == null)
                return;
            TabItem removeItem = tmp.Tag as TabItem;
            if (removeItem != null)
            {
                // A tab found in TechTab is docked, and its index selects the matching chart in
                // techlist.
                int idx=TechTab.Items.IndexOf(removeItem);
                if(idx!=-1)
                {
                
                TechControl tc = techlist[idx];
                string sKey = ValleTix.Controller.MultiMainControl.GetSymbolMapKey(tc.m_symbol, tc.m_symbol2, tc.Formula);
                // The current symbol is cleared when its tab closes, so a later message for the
                // same symbol is not treated as unchanged.
                if (m_symbol == tc.m_symbol)
                {
                    m_symbol = "";
                }
                symbolTabMap.Remove(sKey);
                
                    
                    tc.TC_Close();
                    techlist.Remove(tc);
                    removeItem.Visibility = Visibility.Hidden;
                    removeItem.Content = null;
                    TechTab.Items.Remove(removeItem);
                    if (techlist.Count > 0)
                    {
                        // After a close the first tab is selected while any chart remains.
                        TechTab.SelectedIndex = 0;
                    }
                	// The closed chart's section is also dropped from the INI file when one is in
                	// use.
                	RemoveSymbolFromUserSettingFile(sKey);
                }else{
                	// A tab not found in TechTab belongs to another TabControl; that control's Tag
                	// holds its window, which is closed after the chart is removed from
                	// poptechlist.
                	TabControl items2=removeItem.Parent as TabControl;
	                if(items2 != null)
	                {
	                	TechControl tc2 =removeItem.Content as TechControl;
	                	if(tc2 != null)
	                	{
	                		poptechlist.Remove(tc2);
	                		string sKey = ValleTix.Controller.MultiMainControl.GetSymbolMapKey(tc2.m_symbol, tc2.m_symbol2, tc2.Formula);
		                    symbolTabMap.Remove(sKey);
		                    tc2.TC_Close();
		                    removeItem.Visibility = Visibility.Hidden;
		                    removeItem.Content = null;
		                    items2.Items.Remove(removeItem);
		                    
		                    Window tw =items2.Tag as Window;
		                    if(tw != null)
		                    {
		                    	tw.Close();
		                    }
		                    RemoveSymbolFromUserSettingFile(sKey);
	                	}
	                }
                }
            }
        }

        /// <summary>
        /// Zooms by +10, the same as the Down and minus keys.
        /// </summary>
        private void btn_minus_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                techlist[TechTab.SelectedIndex].SetZoomInOut(10);
            }
        }

        /// <summary>
        /// Zooms by -10, the same as the Up and plus keys.
        /// </summary>
        private void btn_plus_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                techlist[TechTab.SelectedIndex].SetZoomInOut(-10);
            }
        }

        /// <summary>
        /// Restores the controller's default view on the selected chart; it is ignored while a tab
        /// is being built.
        /// </summary>
        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0 && !isAddTab)
            {
            	techlist[TechTab.SelectedIndex].scrollbar.changeView(mainControl.TC_defaultViews);
            }
        }

        /// <summary>
        /// Lets the product selector be dragged by any left-button press; exceptions from DragMove
        /// are swallowed.
        /// </summary>
        private void m_newChar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (m_newChar != null)
                {
                    m_newChar.DragMove();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opens the product selector to add charts. Each non-blank '|'-separated symbol it returns
        /// activates a popped window that already shows it, selects and re-periods an existing tab,
        /// or creates a new tab with the chosen kind, exchange and period.
        /// </summary>
        private void btn_find_Click(object sender, RoutedEventArgs e)
        {
            if (m_newChar == null)
            {
                m_newChar = new ProductSelector2.MainWindow(false);
                m_newChar.Style = I4Framework.Func.GetResource("DarkWindow") as System.Windows.Style;
                m_newChar.Owner = mainWindow;
                m_newChar.MouseLeftButtonDown += new MouseButtonEventHandler(m_newChar_MouseLeftButtonDown);
                m_typeCtrl = new TechTypeControl();
                m_newChar.setCustControl(m_typeCtrl);
                m_newChar.m_exchange = I4Framework.Func.GetAppProperty("DefaultExchange", "").ToString();
                m_newChar.m_symbolKind = I4Framework.Func.GetAppProperty("DefaultSymbolKind", "").ToString();
            }
            // isOK is cleared before showing so a cancelled dialog is not mistaken for an accepted
            // one.
            m_newChar.isOK = false;
            m_newChar.m_dlgType = 0;
            m_newChar.Title = I4Framework.Func.GetResource("TechTrader.k10").ToString();
            System.Windows.Media.Imaging.BitmapSource bs = I4Framework.Func.GetBitmapImage(m_window, "new2.png");
            m_newChar.Icon = bs;
            m_newChar.ShowDialog();
            if (m_newChar.isOK)
            {
                string[] sList = m_newChar.m_symbol.Split('|');
                foreach (string sKey in sList)
                {
                    if (!string.IsNullOrWhiteSpace(sKey))
                    {
                        m_symbol = sKey;
                        // The chosen exchange and kind become the defaults for the next time the
                        // selector is created.
                        I4Framework.Func.SetAppProperty("DefaultExchange", m_newChar.m_exchange);
                        I4Framework.Func.SetAppProperty("DefaultSymbolKind", m_newChar.m_symbolKind);

                        string sKey2 = ValleTix.Controller.MultiMainControl.GetSymbolMapKey(sKey, "", "");
                        bool isOriMain=false;
                		foreach (TechControl chkmain in poptechlist)
		                {
		                	if(chkmain != null && chkmain.m_symbol == sKey && string.IsNullOrEmpty(chkmain.m_symbol2))
		                	{
		                		isOriMain = true;
		                		this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
		                        {
		                            try
		                            {
		                            	System.Windows.Window chkWin = ((((chkmain.Parent as Grid).Parent as Grid).Parent as UserControl).Parent as Grid).Parent as Window;
		                            	chkWin.Activate();
		                            }
		                            catch (Exception ex)
		                            {
		                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.StackTrace);
		                            }
		                        }));
		                		break;
		                	}
		                }
		                if(!isOriMain)
		                {
			                if (symbolTabMap.ContainsKey(sKey2))
			                {
			                    TechTab.SelectedItem = symbolTabMap[sKey2];
			                    if (TechTab.SelectedIndex < techlist.Count && techlist.Count > 0)
			                    {
				                    TechControl tec = techlist[TechTab.SelectedIndex];
				                    tec.m_user_type = m_typeCtrl.m_type;
				                    tec.m_user_mins = m_typeCtrl.m_minute_interval;
				                    tec.m_user_days = m_typeCtrl.m_day_count_minK;
				                    // isAddTab stops the combo handler from applying a second
				                    // period change; ChangePeriod below applies the chosen one
				                    // with its day count.
				                    isAddTab = true;
				                    if (m_typeCtrl.m_type == (int)ValleTix.Components.TimePeriodType.MINUTE)
				                    {
				                        cboMinsType.SelectedIndex = minsList.IndexOf(m_typeCtrl.m_minute_interval);
				                    }
				                    else
				                    {
				                        cboMinsType.SelectedIndex = minsList.Count + m_typeCtrl.m_type;
				                    }
				                    tec.ChangePeriod(m_typeCtrl.m_type, m_typeCtrl.m_minute_interval, m_typeCtrl.m_day_count_minK);
				                    ShowHideDataMode(m_typeCtrl.m_type);
				                    isAddTab = false;
			                    }
			                }
			                else
			                {
			                    TechControl tec = addTabItem(sKey, null);
			                    tec.m_symbolname = m_newChar.m_symbolName;
			                    tec.m_symbol = sKey;
			                    tec.m_symbolKind = m_newChar.m_symbolKind;
			                    tec.m_exchange = m_newChar.m_exchange;
			                    tec.m_user_type = m_typeCtrl.m_type;
			                    tec.m_user_mins = m_typeCtrl.m_minute_interval;
			                    tec.m_user_days = m_typeCtrl.m_day_count_minK;
			                    TechTab.SelectedIndex = TechTab.Items.Count - 2;

			                    // The new tab is the one just selected; it is re-entered under the
			                    // plain single-symbol key.
			                    TabItem item2 = (TabItem)TechTab.SelectedItem;
			                    symbolTabMap.Remove(sKey2);
			                    symbolTabMap.Add(sKey2, item2);
			                    ChangeTitle();

			                    isAddTab = true;
			                    if (m_typeCtrl.m_type == (int)ValleTix.Components.TimePeriodType.MINUTE)
			                    {
			                        cboMinsType.SelectedIndex = minsList.IndexOf(m_typeCtrl.m_minute_interval);
			                    }
			                    else
			                    {
			                        cboMinsType.SelectedIndex = minsList.Count + m_typeCtrl.m_type;
			                    }
			                    tec.ChangePeriod(m_typeCtrl.m_type, m_typeCtrl.m_minute_interval, m_typeCtrl.m_day_count_minK);
			                    ShowHideDataMode(m_typeCtrl.m_type);
			                    isAddTab = false;
			                }
		                }
                    }
                }
            }
        }
		
		/// <summary>
		/// Shows the data-mode button only for a single-symbol chart that passes isTWFSymbol, has a
		/// controller, uses minute data (iType), and whose instrument lists at least two
		/// ';'-separated tradable-time parts. The label reflects the current mode. Other charts
		/// with a controller have the mode switched off. With the default iType of -1 the button
		/// stays hidden.
		/// </summary>
		private void ShowHideDataMode(int iType=-1)
		{
            btnDataMode.Visibility = Visibility.Hidden;
            if (techlist.Count < 1 || TechTab.SelectedIndex >= techlist.Count)
            {
            	return;
            }
       		TechControl tec = techlist[TechTab.SelectedIndex];
       		string symbol1 = tec.m_symbol;
       		string symbol2 = tec.m_symbol2;
       		if (tec.GetMainCtrl != null && isTWFSymbol(symbol1, symbol2))
            {
                // The instrument lookup uses the m_symbol field rather than the chart's own
                // symbol; TechTab_SelectionChanged keeps the two the same.
                if (TCoreAPI.Util.GetInstrumentInfo(m_symbol).TradableTime.Split(';').Length >= 2 && iType == (int)ValleTix.Components.TimePeriodType.MINUTE)
                {
                    if (tec.GetMainCtrl.isTWF_MinK_Mode)
                    {
                        btnDataMode.Content = I4Framework.Func.GetResource("TechTrader.k60", "早盤");
                    }
                    else
                    {
                        btnDataMode.Content = I4Framework.Func.GetResource("TechTrader.k61", "全時段");
                    }
                    btnDataMode.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (tec.GetMainCtrl != null)
                {
                    tec.GetMainCtrl.isTWF_MinK_Mode = false;
                }
            }
		}

        /// <summary>
        /// Opens the product selector to change the selected chart. Two-symbol charts return early,
        /// before the dialog is shown. In single mode only the first returned symbol is used;
        /// otherwise each symbol updates the current chart's period, activates a popped window,
        /// selects an existing tab, or replaces the selected tab's symbol in place.
        /// </summary>
        private void btn_update_Click(object sender, RoutedEventArgs e)
        {
            if (m_newChar == null)
            {
                m_newChar = new ProductSelector2.MainWindow(false);
                m_newChar.Style = I4Framework.Func.GetResource("DarkWindow") as System.Windows.Style;
                m_newChar.Owner = mainWindow;
                m_newChar.MouseLeftButtonDown += new MouseButtonEventHandler(m_newChar_MouseLeftButtonDown);
                m_typeCtrl = new TechTypeControl();
                m_newChar.setCustControl(m_typeCtrl);
                m_newChar.m_exchange = I4Framework.Func.GetAppProperty("DefaultExchange", "").ToString();
                m_newChar.m_symbolKind = I4Framework.Func.GetAppProperty("DefaultSymbolKind", "").ToString();
            }
            m_newChar.isOK = false;
            m_newChar.m_dlgType = 1;
            m_newChar.Title = I4Framework.Func.GetResource("TechTrader.k27").ToString();
            System.Windows.Media.Imaging.BitmapSource bs = I4Framework.Func.GetBitmapImage(m_window, "edit2.png");
            m_newChar.Icon = bs;
            TechControl tec =null;
            if (techlist.Count > 0 && TechTab.SelectedIndex != -1)
            {
                tec =techlist[TechTab.SelectedIndex];
                if (!string.IsNullOrEmpty(tec.m_symbol2)) return;
                m_newChar.u_exchange = tec.m_exchange;
                m_newChar.u_symbolKind = tec.m_symbolKind;
                m_typeCtrl.m_day_count_minK = tec.m_day_count_minK;
            }

            m_newChar.m_symbol = m_symbol;
            if (mainWindow != null)
            {
                // Centers the dialog over the main window using its current size and position.
                m_newChar.Left = mainWindow.Left + mainWindow.Width / 2 - m_newChar.Width / 2;
                m_newChar.Top = mainWindow.Top + mainWindow.Height / 2 - m_newChar.Height / 2 ;
            }
            m_newChar.ShowDialog();
            if (m_newChar.isOK)
            {
                string[] sList = m_newChar.m_symbol.Split('|');
                if (m_sSingleMode == "Y")
                {
                	if (sList.Length < 1)
                	{
                		return;
                	}
                	string sKey = sList[0];
                	// With no chart yet, addSymbol creates one; techlist is then non-empty, so the
                	// block below also runs and rekeys and re-periods that new tab.
                	if (techlist.Count == 0)
                	{
                		m_symbol = sKey;
                		addSymbol(sKey);
                	}
                	if (techlist.Count > 0) {
                        m_symbol = sKey;
                        string sKey2 = ValleTix.Controller.MultiMainControl.GetSymbolMapKey(sKey, "", "");
                        TabItem item2 = (TabItem)TechTab.SelectedItem;
                        tec = techlist[TechTab.SelectedIndex];
                        // The tab keeps its position, but its map entry moves from the old key to
                        // the new single-symbol key.
                        string stecKey = ValleTix.Controller.MultiMainControl.GetSymbolMapKey(tec.m_symbol, tec.m_symbol2, tec.Formula);
						symbolTabMap.Remove(stecKey);
                        tec.m_symbol = m_symbol;
                        symbolTabMap.Remove(sKey2);
                        symbolTabMap.Add(sKey2, item2);
                        tec.m_exchange = m_newChar.u_exchange;
                        tec.m_symbolKind = m_newChar.m_symbolKind;
                        tec.m_symbolname = GetSymbolName(m_symbol);
                        tec.m_user_type = m_typeCtrl.m_type;
                        tec.m_user_mins = m_typeCtrl.m_minute_interval;
                        tec.m_user_days = m_typeCtrl.m_day_count_minK;
                        TextBlock tb = item2.Header as TextBlock;
                        if (tb != null)
                        {
                            tb.Text = ValleTix.Controller.MultiMainControl.TC_getShowSymbol(m_symbol);
                            tb.ToolTip = tb.Text;
                        }
                        ChangeTitle();
                        isAddTab = true;
                        if (m_typeCtrl.m_type == (int)ValleTix.Components.TimePeriodType.MINUTE)
                        {
                            cboMinsType.SelectedIndex = minsList.IndexOf(m_typeCtrl.m_minute_interval);
                        }
                        else
                        {
                            cboMinsType.SelectedIndex = minsList.Count + m_typeCtrl.m_type;
                        }
                        tec.ChangePeriod(m_typeCtrl.m_type, m_typeCtrl.m_minute_interval, m_typeCtrl.m_day_count_minK);
                        ShowHideDataMode(m_typeCtrl.m_type);
                        isAddTab = false;
                	}
                	// Single-mode changes are written to the INI file right away.
                	WriteUserSettingFile();
                }
                else
                {
                    foreach (string sKey in sList)
                    {
                        if (!string.IsNullOrWhiteSpace(sKey))
                        {
                            // The symbol already shown only gets the newly chosen period.
                            if (m_symbol == sKey)
                            {
                                tec = techlist[TechTab.SelectedIndex];
                                tec.m_user_type = m_typeCtrl.m_type;
                                tec.m_user_mins = m_typeCtrl.m_minute_interval;
                                tec.m_user_days = m_typeCtrl.m_day_count_minK;
                                isAddTab = true;
                                if (m_typeCtrl.m_type == (int)ValleTix.Components.TimePeriodType.MINUTE)
                                {
                                    cboMinsType.SelectedIndex = minsList.IndexOf(m_typeCtrl.m_minute_interval);
                                }
                                else
                                {
                                    cboMinsType.SelectedIndex = minsList.Count + m_typeCtrl.m_type;
                                }
                                tec.ChangePeriod(m_typeCtrl.m_type, m_typeCtrl.m_minute_interval, m_typeCtrl.m_day_count_minK);
                                ShowHideDataMode(m_typeCtrl.m_type);
                                isAddTab = false;
                            }
                            else
                            {
                            	bool isOriMain=false;
                        		foreach (TechControl chkmain in poptechlist)
				                {
				                	if(chkmain != null && chkmain.m_symbol == sKey && string.IsNullOrEmpty(chkmain.m_symbol2))
				                	{
				                		isOriMain = true;
				                		this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
		                                {
		                                    try
		                                    {
		                                    	System.Windows.Window chkWin = ((((chkmain.Parent as Grid).Parent as Grid).Parent as UserControl).Parent as Grid).Parent as Window;
				                            	chkWin.Activate();
		                                    }
		                                    catch (Exception ex)
		                                    {
		                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.StackTrace);
		                                    }
		                                }));
				                		break;
				                	}
				                }
				                if(!isOriMain)
                            	{
                            	
		                            string sKey2 = ValleTix.Controller.MultiMainControl.GetSymbolMapKey(sKey, "", "");
		                            if (symbolTabMap.ContainsKey(sKey2))
		                            {
		                                TechTab.SelectedItem = symbolTabMap[sKey2];

		                                tec = techlist[TechTab.SelectedIndex];
		                                tec.m_user_type = m_typeCtrl.m_type;
		                                tec.m_user_mins = m_typeCtrl.m_minute_interval;
		                                tec.m_user_days = m_typeCtrl.m_day_count_minK;
		                                isAddTab = true;
		                                if (m_typeCtrl.m_type == (int)ValleTix.Components.TimePeriodType.MINUTE)
		                                {
		                                    cboMinsType.SelectedIndex = minsList.IndexOf(m_typeCtrl.m_minute_interval);
		                                }
		                                else
		                                {
		                                    cboMinsType.SelectedIndex = minsList.Count + m_typeCtrl.m_type;
		                                }
		                                tec.ChangePeriod(m_typeCtrl.m_type, m_typeCtrl.m_minute_interval, m_typeCtrl.m_day_count_minK);
		                                ShowHideDataMode(m_typeCtrl.m_type);
		                                isAddTab = false;
		                            }
		                            else
		                            {
		                                // With no chart open, the first symbol opens one and the
		                                // method returns, so any remaining symbols in the list are
		                                // not processed.
		                                if (techlist.Count < 1)
		                                {
		                                    m_symbol = sKey;
		                                    string symbolName = GetSymbolName(sKey);
		                                    addSymbol(symbolName);
		                                    return;
		                                }
		                                m_symbol = sKey;

		                                // The selected tab is reused for the new symbol rather
		                                // than adding another tab.
		                                TabItem item2 = (TabItem)TechTab.SelectedItem;
		                                tec = techlist[TechTab.SelectedIndex];
		                                
		                                string stecKey = ValleTix.Controller.MultiMainControl.GetSymbolMapKey(tec.m_symbol, tec.m_symbol2, tec.Formula);
										symbolTabMap.Remove(stecKey);
		                                
		                                tec.m_symbol = m_symbol;
		                                
		                                symbolTabMap.Remove(sKey2);
		                                symbolTabMap.Add(sKey2, item2);
		                                tec.m_exchange = m_newChar.u_exchange;
		                                tec.m_symbolKind = m_newChar.m_symbolKind;
		                                tec.m_symbolname = GetSymbolName(m_symbol);
		                                tec.m_user_type = m_typeCtrl.m_type;
		                                tec.m_user_mins = m_typeCtrl.m_minute_interval;
		                                tec.m_user_days = m_typeCtrl.m_day_count_minK;
		                                TextBlock tb = item2.Header as TextBlock;
		                                if (tb != null)
		                                {
		                                    tb.Text = ValleTix.Controller.MultiMainControl.TC_getShowSymbol(m_symbol);
		                                    tb.ToolTip = tb.Text;
		                                }
		                                ChangeTitle();
		                                isAddTab = true;
		                                if (m_typeCtrl.m_type == (int)ValleTix.Components.TimePeriodType.MINUTE)
		                                {
		                                    cboMinsType.SelectedIndex = minsList.IndexOf(m_typeCtrl.m_minute_interval);
		                                }
		                                else
		                                {
		                                    cboMinsType.SelectedIndex = minsList.Count + m_typeCtrl.m_type;
		                                }
		                                tec.ChangePeriod(m_typeCtrl.m_type, m_typeCtrl.m_minute_interval, m_typeCtrl.m_day_count_minK);
		                                ShowHideDataMode(m_typeCtrl.m_type);
		                                isAddTab = false;
		                            }
	                            }
                            }
                        }
                    }
                }
            }
        }
        
         private void SaveChart_Click(object sender, RoutedEventArgs e)
        {
            FloderDialogControl msDlg = new FloderDialogControl();
            msDlg.Title = I4Framework.Func.GetResource("TechTrader.k29", "0").ToString();
            msDlg.Owner = mainWindow;
            System.Windows.Media.Imaging.BitmapSource bs = I4Framework.Func.GetBitmapImage(m_window, "save2.png");
            msDlg.Icon = bs;
            msDlg.ShowDialog();
            if (msDlg.IsOk)
            {
                try
                {
                    FileStream pfileStream = new FileStream(msDlg.SelectedPath + "\\ChartTrader.txt", FileMode.OpenOrCreate);
                    using (StreamWriter sMessage = new StreamWriter(pfileStream, Encoding.UTF8))
                    {
                        // One is subtracted for the add tab.
                        string str1 = string.Format("{0},{1}", TechTab.Items.Count - 1, TechTab.SelectedIndex);
                        sMessage.WriteLine(str1);

                        System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
                        System.Text.StringBuilder strBuilder2 = new System.Text.StringBuilder();
                        System.Text.StringBuilder strBuilder3 = new System.Text.StringBuilder();
                        System.Text.StringBuilder strBuilder4 = new System.Text.StringBuilder();
                        System.Text.StringBuilder strBuilder5 = new System.Text.StringBuilder();
                        System.Text.StringBuilder strBuilder6 = new System.Text.StringBuilder();
                        System.Text.StringBuilder strBuilder7 = new System.Text.StringBuilder();
                        System.Text.StringBuilder strBuilder8 = new System.Text.StringBuilder();
                        foreach (TabItem item in TechTab.Items)
                        {
                            if (item != null && item != tabItem_add)
                            {
                                int i = TechTab.Items.IndexOf(item);
                                // Charts never shown get a controller without the default argument
                                // so their values can be read.
                                if (techlist[i].GetMainCtrl == null)
                                {
                                    techlist[i].SetMainControl(false);
                                }
                                // Unlike saveParam, symbols are written as "symbol:name", which
                                // LoadTabInfo reads as a symbol pair.
                                strBuilder.AppendFormat("{0}:{1},", techlist[i].m_symbol, techlist[i].m_symbolname);
                                strBuilder2.AppendFormat("{0},", techlist[i].getRowCnt());
                                strBuilder3.AppendFormat("{0},", techlist[i].m_day_count_minK);
                                strBuilder4.AppendFormat("{0},", techlist[i].m_symbolKind);
                                strBuilder5.AppendFormat("{0},", techlist[i].m_exchange);
                                strBuilder6.AppendFormat("{0},", techlist[i].m_type);
                                strBuilder7.AppendFormat("{0},", techlist[i].m_minute_interval);
                                if (techlist[i].m_isMultiSymbol == true)
                                {
                                    strBuilder8.AppendFormat("{0}:{1},", i, techlist[i].GetMultiParam());
                                }
                                techlist[i].SaveAppStatus(i, msDlg.SelectedPath + "\\");
                            }
                        }

                        sMessage.WriteLine(strBuilder);
                        sMessage.WriteLine(strBuilder2);
                        sMessage.WriteLine(strBuilder3);
                        sMessage.WriteLine(strBuilder4);
                        sMessage.WriteLine(strBuilder5);
                        sMessage.WriteLine(strBuilder6);
                        sMessage.WriteLine(strBuilder7);
                        sMessage.WriteLine(strBuilder8);
                        sMessage.Close();
                    }
                    pfileStream.Close();
                    pfileStream = null;
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.StackTrace);
                }
            }

        }

        /// <summary>
        /// Replaces all docked tabs with the contents of a ChartTrader.txt. Tabs are closed from
        /// the last chart tab down to 0 so the remaining indices stay valid. The file's lines then
        /// fill the same fields InitCtrl reads, and LoadTabInfo rebuilds the tabs in app-property
        /// mode.
        /// </summary>
        private void LoadChart_Click(object sender, RoutedEventArgs e)
        {
            FloderDialogControl msDlg = new FloderDialogControl();
            msDlg.Title = I4Framework.Func.GetResource("TechTrader.k28", "0").ToString();
            msDlg.ShowNewFolder = false;
            msDlg.Owner = mainWindow;
            System.Windows.Media.Imaging.BitmapSource bs = I4Framework.Func.GetBitmapImage(m_window, "open2.png");
            msDlg.Icon = bs;
            msDlg.ShowDialog();
            if (msDlg.IsOk)
            {
                string sPath = msDlg.SelectedPath + "\\ChartTrader.txt";
                if (System.IO.File.Exists(sPath))
                {
                
	                try
	                {   
	                		for(int i=TechTab.Items.Count-2;i>=0;i--)
	                		{
	                			// The TabItem's Tag is its close button, which btn_close_Click
	                			// expects as the sender.
	                			btn_close_Click(((TabItem)TechTab.Items[i]).Tag,null);
	                		}
	                    using (StreamReader sr = new StreamReader(sPath))
	                    {
	                        int i = 0;
	                        string line;
	
	                        while ((line = sr.ReadLine()) != null)
	                        {
	                            // The line index decides the field: 0 holds count and selected
	                            // tab, 1 to 8 hold the lists written by SaveChart_Click.
	                            if (i == 1)
	                            {
	                                m_symbolList = line;
	
	                            }
	                            else if (i == 2)
	                            {
	                                m_rowcountList = line;
	                            }
	                            else if (i == 3)
	                            {
	                                m_datacount = line;
	                            }
	                            else if (i == 4)
	                            {
	                                m_symbolKind = line;
	                            }
	                            else if (i == 5)
	                            {
	                                m_exchange = line;
	                            }
	                            else if (i == 6)
	                            {
	                                m_timeType = line;
	                            }
	                            else if (i == 7)
	                            {
	                                m_time_interval = line;
	                            }
	                            else if (i == 8)
	                            {
	                                m_multi_symbol = line;
	                            }
	                            else if (i == 0)
	                            {
	                                string[] ss = line.Split(',');
	                                if (ss.Length == 2)
	                                {
	                                    int.TryParse(ss[0], out m_count);
	                                    int.TryParse(ss[1], out m_tabIdx);
	                                }
	                            }
	                            i += 1;
	                        }
	                        sr.Close();
	                    }
	                    // New charts read their saved files from this folder during LoadTabInfo,
	                    // and the prefix is cleared afterwards so later tabs do not use it.
	                    s_loadPath = msDlg.SelectedPath + "\\";
	                    if (string.IsNullOrWhiteSpace(m_sFrameworkShowMenu))
		    			{
		                    LoadTabInfo();
		                }
	                    s_loadPath = "";
	                    MainWindow_Closing(null, null);
	                }
	                catch (Exception ex)
	                {
	                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.StackTrace);
	                }
                }

            }
        }
        
        /// <summary>
        /// Opens the settings dialog for the selected chart, creating the control and window on
        /// first use; closing or leaving the dialog saves through UserControl1_Deactivated.
        /// </summary>
        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex == -1 || techlist.Count == 0)
                return;
            if (m_setting == null)
            {
                m_setting = new TechSettingControl();
            }
            m_setting.loadValue(techlist[TechTab.SelectedIndex]);
            if (m_window == null)
            {
                m_window = new myWindow();
                m_window.Owner = mainWindow;
                m_window.Deactivated += new EventHandler(UserControl1_Deactivated);
                m_window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            System.Windows.Media.Imaging.BitmapSource bs = I4Framework.Func.GetBitmapImage(m_window, "setting.png");
            m_window.Icon = bs;
            m_window.Title = I4Framework.Func.GetResource("TechTrader.k12").ToString();
            m_window.changeContent(m_setting);
            m_window.ShowDialog();

        }


        private void btn_dayType_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btn_weekType_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the shared popup with the period picker below the clicked button. Placement is
        /// reset only when the popup last showed something else, and the picker is pre-filled with
        /// the selected chart's period.
        /// </summary>
        private void btn_TickType_Click(object sender, RoutedEventArgs e)
        {
            if (m_Period == null)
            {
                m_Period = new TechPeriodControl();
                m_Period.m_parent = this;
            }
            if(m_Popup.m_type!=3)
            {
	            m_Popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
	            m_Popup.PlacementTarget = sender as Button;
	            m_Popup.m_type=3;
	            m_Period.m_type = 5;
            }
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                m_Period.m_TechType = techlist[TechTab.SelectedIndex].m_type;
                m_Period.m_minute_interval = techlist[TechTab.SelectedIndex].m_minute_interval;
            }
            m_Popup.StaysOpen = false;
            m_Popup.changeContent(m_Period);
            m_Popup.IsOpen = true;
        }

        /// <summary>
        /// Same as the tick popup, but with the popup kind 4 and picker type 6.
        /// </summary>
        private void btn_VolumeType_Click(object sender, RoutedEventArgs e)
        {
            if (m_Period == null)
            {
                m_Period = new TechPeriodControl();
                m_Period.m_parent = this;
            }
            if(m_Popup.m_type!=4)
            {
	            m_Popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
	            m_Popup.PlacementTarget = sender as Button;
	            m_Popup.m_type=4;
	            m_Period.m_type = 6;
            }
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                m_Period.m_TechType = techlist[TechTab.SelectedIndex].m_type;
                m_Period.m_minute_interval = techlist[TechTab.SelectedIndex].m_minute_interval;
            }
            m_Popup.StaysOpen = false;
            m_Popup.changeContent(m_Period);
            m_Popup.IsOpen = true;
        }

        private void btn_ShowReport_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Keeps m_symbol, the window title, the period combo and the data-mode button in step with
        /// the selected chart, with isAddTab set so the combo update does not call ChangePeriod.
        /// Selecting the add tab changes nothing, because its index equals techlist.Count. The
        /// selected index is also written to the INI file when one is in use.
        /// </summary>
        private void TechTab_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        	btnDataMode.Visibility = Visibility.Hidden;
            try
            {
            	if (TechTab.SelectedIndex != -1 && techlist.Count > TechTab.SelectedIndex)
            	{
                isAddTab = true;
                TechControl t = techlist[TechTab.SelectedIndex];
                m_symbol = t.m_symbol;
                ChangeTitle();
                // The combo is cleared first, so an interval not in minsList leaves it empty
                // instead of showing the previous chart's entry.
                cboMinsType.SelectedIndex = -1;
                if (t.m_type == (int)ValleTix.Components.TimePeriodType.MINUTE)
                {
                    cboMinsType.SelectedIndex = minsList.IndexOf(t.m_minute_interval);
                }
                else
                {
                    cboMinsType.SelectedIndex = minsList.Count + t.m_type;
                }
                ShowHideDataMode(t.m_type);
                isAddTab = false;
                if(!string.IsNullOrWhiteSpace(strTechChartUserSettingFilePath))
			    {
			    	WritePrivateProfileString("General", "TabSelectedIndex", TechTab.SelectedIndex.ToString(), strTechChartUserSettingFilePath);
			    }
            	}
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// True only for a single-symbol chart whose symbol starts with one of the three listed
        /// prefixes; any second symbol makes it false.
        /// </summary>
        public bool isTWFSymbol(string symbol1,string symbol2)
        {
            if (symbol2.Length > 0) return false;
            if (symbol1.IndexOf("TC.F.TWF.")==0 || 
                symbol1.IndexOf("TC.O.TWF.") == 0 || 
                symbol1.IndexOf("TC.F2.TWF.") == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts a drag of a chart tab while the left button is held, but only with at least two
        /// chart tabs and not when the press is on a button such as close. A snapshot of the chart
        /// becomes the drag cursor. DoDragDrop blocks until the drag ends, and when the drop did
        /// not land on this tab strip the tab is popped into its own window.
        /// </summary>
        private void TabItem_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (System.Windows.Input.Mouse.PrimaryDevice.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                if (TechTab.Items.Count < 3 || isDragging)
                {
                    return;
                }
                TabItem dragItem = e.Source as TabItem;
                if (dragItem == null || dragItem == tabItem_add)
                {
                    return;
                }

                Button btn = I4Framework.Utilities.TreeHelper.TryFindFromPoint<Button>(sender as UIElement, e.GetPosition(dragItem));
                if (btn != null)
                {
                    return;
                }
                isDragging = true;
                dropInSelf = false;
                m_DragTabItem = dragItem;
                UserControl contrl = dragItem.Content as UserControl;
                if (contrl == null || contrl.ActualHeight == 0 || contrl.ActualWidth == 0)
                {
                    return;
                }
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "drag item start");
                // The snapshot is rendered at 96 DPI at the chart's actual size, and a zero size
                // returns earlier because a bitmap needs positive dimensions.
                RenderTargetBitmap image = new RenderTargetBitmap((int)contrl.ActualWidth, (int)contrl.ActualHeight, 96d, 96d,
                                        System.Windows.Media.PixelFormats.Pbgra32);
                image.Render(dragItem.Content as UserControl);
                Image p_image = new Image();
                p_image.Source = image;
                p_image.Height = 100;
                my_cursor = I4Framework.Utilities.CursorHelper.CreateCursor(p_image as UIElement,
                                                 0, 0,96,96);
                GiveFeedbackEventHandler gfHandler = new System.Windows.GiveFeedbackEventHandler(DragSource_GiveFeedback);
                this.GiveFeedback += gfHandler;

                // DoDragDrop returns only after the drop or cancel, so isDragging and the feedback
                // handler are reset only afterwards.
                DragDrop.DoDragDrop(dragItem, dragItem, System.Windows.DragDropEffects.All);
                isDragging = false;
                this.GiveFeedback -= gfHandler;
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "drag item end");
                if (dropInSelf == true)
                {
                    return;
                }
                popTechWindow();
            }
        }

        /// <summary>
        /// A double-click on a chart tab's header text pops that tab out, when at least two chart
        /// tabs exist; the header TextBlock's Tag leads to its TabItem.
        /// </summary>
        private void tabItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (TechTab.Items.Count < 3 || e.ClickCount < 2)
            {
                return;
            }
            TextBlock bk = e.Source as TextBlock;
            if (bk == null)
            {
            	return;
            }
            TabItem item = bk.Tag as TabItem;
            if (item == null || item == tabItem_add)
            {
                return;
            }
            m_DragTabItem = item;
            popTechWindow();
        }

        /// <summary>
        /// Handles a drop on the tab strip. It finds the target tab from the event source or from
        /// the parent of a header TextBlock, and marks the drag as ending here so no window pops
        /// out. It then moves the dragged tab and its chart to the target position in both
        /// collections. Drops onto the add tab or onto the dragged tab only prevent the pop-out.
        /// </summary>
        private void TabItem_Drop(object sender, DragEventArgs e)
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "drag item drop");
            TabItem item = e.Source as TabItem;
            
            TabItem dragItem = e.Data.GetData(typeof(TabItem)) as TabItem;
            if (item == null && !(e.Source is TextBlock) || dragItem == null)
            {
                return;
            }
            if (item == null)
            {
            	item = (e.Source as TextBlock).Parent as TabItem;
            	if (item == null)
            	{
            		return;
            	}
            }
            dropInSelf = true;
            
            if (!item.Equals(dragItem) && item != tabItem_add)
            {
                isAddTab = true;
                // Both indexes are taken before any change. For [A, B, C, +], dragging A onto C
                // removes A to give [B, C, +] and inserts at 2 to give [B, C, A, +]; techlist is
                // moved the same way.
                int iDragIndex = TechTab.Items.IndexOf(dragItem);
                int iDropIndex = TechTab.Items.IndexOf(item);
                TechControl tc = techlist[iDragIndex];

                TechTab.Items.Remove(dragItem);
                TechTab.Items.Insert(iDropIndex, dragItem);

                techlist.RemoveAt(iDragIndex);
                techlist.Insert(iDropIndex, tc);

                TechTab.SelectedIndex = iDropIndex;
                isAddTab = false;
            }
        }

        /// <summary>
        /// Replaces the default drag cursors with the snapshot cursor built when the drag started.
        /// </summary>
        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                System.Windows.Input.Mouse.SetCursor(my_cursor);
                e.UseDefaultCursors = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Moves the dragged or double-clicked tab into its own window. The chart goes from
        /// techlist to poptechlist and the tab and its map entry are removed. The chart is detached
        /// from the tab before being put into a myPopTechControl, since a WPF element can have only
        /// one parent. Errors are logged.
        /// </summary>
        private void popTechWindow()
        {
            try
            {
                myWindow neww = new myWindow();
                neww.Icon = mainWindow.Icon;
                neww.m_isDialog = false;
                neww.ShowInTaskbar = true;
                // The index is taken before removal; techlist and TechTab.Items are then changed
                // at that same position.
                int idx=TechTab.Items.IndexOf(m_DragTabItem);
                poptechlist.Add(techlist[idx]);
                techlist.RemoveAt(idx);
                TechTab.Items.Remove(m_DragTabItem);
                TechControl tec = m_DragTabItem.Content as TechControl;
                string sKey = ValleTix.Controller.MultiMainControl.GetSymbolMapKey(tec.m_symbol, tec.m_symbol2, tec.Formula);
                symbolTabMap.Remove(sKey);
                m_DragTabItem.Content = null;
                neww.Title = mainWindow.Title + " - ";
                if (!string.IsNullOrEmpty(tec.Formula))
                {
                    neww.Title = neww.Title + tec.Formula + " ";
                }
                neww.Title = neww.Title + ValleTix.Controller.MultiMainControl.TC_getShowSymbol(tec.m_symbol);
                if (!string.IsNullOrEmpty(tec.m_symbol2))
                {
                    neww.Title = neww.Title + " - " + ValleTix.Controller.MultiMainControl.TC_getShowSymbol(tec.m_symbol2);
                }
                tec.FontSize = this.FontSize;
                 TechTab.SelectedIndex = 0;
                
                // The window is stored in the chart's Tag; the Unloaded cleanup casts it back to
                // hide and close popped windows.
                tec.Tag = neww;
                myPopTechControl popC = new myPopTechControl(tec.GetMainCtrl);
                // The popup gets the chart's current size plus 40 in height.
                popC.Height = tec.ActualHeight +40 ;
                popC.Width = tec.ActualWidth;
                popC.changeContent(tec);
                neww.changeContent(popC);
                
                neww.Show();
                // The window is placed 50 units up and left of the cursor, using the screen
                // position reported by Windows Forms.
                neww.Left = System.Windows.Forms.Cursor.Position.X - 50;
                neww.Top = System.Windows.Forms.Cursor.Position.Y - 50;
                neww.Activate();

                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "pop window");
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, e.StackTrace);
            }
        }

        private void cboAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// On each mouse move, the toolbar is synced to the controller's current line type: -1
        /// checks the cross button, -2 the mouse button, and any other value checks the drawing
        /// button whose Tag matches it.
        /// </summary>
        private void mouse_move(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (mainControl.TC_DrawLineType == -1)
            {
                if (btn_cross.IsChecked != true)
                {
                    btn_cross.IsChecked = true;
                    Keyboard.Focus(btn_cross);
                }
            }

            else if (mainControl.TC_DrawLineType == -2)
            {
                if (btn_mouse.IsChecked != true)
                {
                    btn_mouse.IsChecked = true;
                    Keyboard.Focus(btn_mouse);
                }
            }
            else
            {
                btn_cross.IsChecked = false;
                btn_mouse.IsChecked = false;
                foreach (var item in drawPanel.Children)
                {
                    if (item is RadioButton)
                    {
                        ((RadioButton)item).IsChecked = false;
                        if (((RadioButton)item).Tag.ToString() == mainControl.TC_DrawLineType.ToString())
                        {
                            ((RadioButton)item).IsChecked = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes the clicked drawing tool current. When the selected chart's controller has no
        /// class for that id, one is created by reflection from mapLine. The first dotted segment
        /// names the assembly and the whole string names the type: "Asm.Ns.Tool" loads "Asm" and
        /// looks up "Asm.Ns.Tool". The line width is then set to 2.
        /// </summary>
        private void btn_drawLine_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex == -1 || techlist.Count == 0)
            {
                return;
            }
            RadioButton toggleButton = sender as RadioButton;
            if (toggleButton == null)
            {
                return;
            }
            int i = int.Parse(toggleButton.Tag.ToString());
            toggleButton.IsChecked = true;
            TechControl tec = techlist[TechTab.SelectedIndex];
            // The line type is set on the shared controller, while the tool class is looked up and
            // added on the selected chart's own controller.
            mainControl.TC_DrawLineType = i;
            m_lineType = i;

            if (tec.GetMainCtrl.TC_DrawLineClass(i) == null)
            {
                if (mapLine.ContainsKey(i))
                {
                    string[] sLine = mapLine[i].Split('.');
                    System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(sLine[0]);
                    Type newType = null;
                    string s = sLine[0];
                    for (int k = 1; k < sLine.Length; k++)
                    {
                        s = s + "." + sLine[k];
                    }
                    newType = assembly.GetType(s);
                    if (newType == null)
                    {
                        return;
                    }
                    ValleTix.DrawLine.BaseDrawLine t = System.Activator.CreateInstance(newType) as ValleTix.DrawLine.BaseDrawLine;
                    if (t != null)
                    {
                        tec.GetMainCtrl.TC_AddLineClass(i, t);
                    }
                    tec.GetMainCtrl.TC_DrawLineWidth = 2;
                }
            }
        }

        /// <summary>
        /// Changing the picker color sets the draw-line brush on the shared controller.
        /// </summary>
        private void colorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            if (mainControl != null)
            {
                mainControl.TC_DrawLineColor = new SolidColorBrush(colorPicker.SelectedColor);
            }
        }

        private void btn_Redo_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex == -1 || techlist.Count == 0)
            {
                return;
            }
            techlist[TechTab.SelectedIndex].GetMainCtrl.TC_drawLineReverse();
        }

        /// <summary>
        /// Clears the selected chart's drawings and saves the now empty set.
        /// </summary>
        private void btn_Clear_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex == -1 || techlist.Count == 0)
            {
                return;
            }
            TechControl tec = techlist[TechTab.SelectedIndex];
            tec.GetMainCtrl.TC_drawLineClear();
            tec.GetMainCtrl.TC_SaveDrawLine();
        }

        private void AddValleTix_Click(object sender, RoutedEventArgs e)
        {
            if (gridChart.Visibility == Visibility.Collapsed)
            {
                gridChart.Visibility = Visibility.Visible;
            }
            else
            {
                gridChart.Visibility = Visibility.Collapsed;
            }
        }
        
         /// <summary>
         /// Disables the reload button and reloads the selected chart; the reload timer re-enables
         /// the button once the chart reports its data ready.
         /// </summary>
         private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
        	if (techlist.Count > 0 && TechTab.SelectedIndex >= 0 && TechTab.SelectedIndex < techlist.Count)
            {
            	btn_reload.IsEnabled=false;
            	techlist[TechTab.SelectedIndex].TechReload();
            	m_timerReload.Start();
            }
        }
        
        private void TimerReload_Tick(object sender, EventArgs e)
        {
            if (TechTab.SelectedIndex >= 0 && TechTab.SelectedIndex < techlist.Count && techlist[TechTab.SelectedIndex].TC_IsKDataReady)
            {
                m_timerReload.Stop();
                btn_reload.IsEnabled = true;
            }
        }

        /// <summary>
        /// Polls until load and quote readiness, then runs the deferred I4_APP_RUN once.
        /// </summary>
        private void TimerChangeSymbol(object sender, EventArgs e)
        {
            // Waits until the control is loaded, the quote API is connected, its symbol lookup has
            // updated and parameters are waiting; the timer is stopped before the replay so it
            // runs once.
            if (!isLoad || !mainControl.isQuoteApiConnected || !mainControl.isOnSymbolLookupUpdate||m_msglist == null || m_msglist.Length==0)
            {
                return;
            }
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "Do TimerChangeSymbol");
            m_timerChangeSymbol.Stop();
            ChangeSymbol(m_msglist);
        }

        /// <summary>
        /// Switches to mouse mode (-2) on the selected chart; the first Loaded also calls this with
        /// null arguments when the saved mouse type is not "0".
        /// </summary>
        private void MouseButton_Click(object sender, RoutedEventArgs e)
        {
            m_lineType = -2;
            if (TechTab.SelectedIndex >= 0 && TechTab.SelectedIndex < techlist.Count)
            {
                btn_mouse.IsChecked = true;
                techlist[TechTab.SelectedIndex].setLineType(-2);
            }
        }

        /// <summary>
        /// Switches to crosshair mode (-1) on the selected chart.
        /// </summary>
        private void CrossButton_Click(object sender, RoutedEventArgs e)
        {
            m_lineType = -1;
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                btn_cross.IsChecked = true;
                techlist[TechTab.SelectedIndex].setLineType(-1);
            }
        }

        /// <summary>
        /// Shows the color pad in the shared popup, centered over the tabs, together with the
        /// selected chart's current line type.
        /// </summary>
        private void ColorPad_Click(object sender, RoutedEventArgs e)
        {
            if (TechTab.SelectedIndex != -1 && techlist.Count > 0)
            {
                if (m_Popup.m_type != 5)
                {
                    m_Popup.PlacementTarget = this.TechTab;
                    m_Popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
                    m_Popup.m_type = 5;
                }

                TechControl tec = techlist[TechTab.SelectedIndex];
                m_Popup.m_linetype = tec.GetMainCtrl.TC_DrawLineType;
                m_Popup.StaysOpen = false;
                m_Popup.changeContent(colorpad);
                m_Popup.IsOpen = true;                
                
            }
        }

        private void intUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        private void cbo_ordertype_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        public void ChangePeriod()
        {
        }
       
        
        /// <summary>
        /// Stores the lock state as the bool text, "True" or "False", which LoadUserSettingFile
        /// compares against "True".
        /// </summary>
        private void btn_Lock_Click(object sender, RoutedEventArgs e)
        {
        	WritePrivateProfileString("General", "SymbolChecked", btn_Lock.IsChecked.ToString(), strTechChartUserSettingFilePath);
        }

        /// <summary>
        /// Applies a period the user picks in the combo to the selected chart. Indexes below
        /// minsList.Count are minutes, so index 4 means 10 minutes. Later indexes give the type
        /// index - minsList.Count with interval 0. Nothing happens while isAddTab is set.
        /// </summary>
        private void cboMinsType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboMinsType.SelectedIndex != -1 && !isAddTab)
            {
                int type = 0;
                int interval = 0;
                if (cboMinsType.SelectedIndex < minsList.Count)
                {
                    type = (int)ValleTix.Components.TimePeriodType.MINUTE;
                    interval = minsList[cboMinsType.SelectedIndex];
                }
                else
                {
                    type = cboMinsType.SelectedIndex - minsList.Count;
                }
                if (TechTab.SelectedIndex >= 0 &&TechTab.Items.Count>0&& techlist.Count > 0 && TechTab.SelectedIndex<techlist.Count)
                {
                    TechControl tec = techlist[TechTab.SelectedIndex];
                    // The chart keeps its own day count unless the type or interval really
                    // changes; only then is the controller's default for the new period used.
                    int defaultDays = tec.m_day_count_minK;
                    if (type != tec.m_type || interval != tec.m_minute_interval)
                    {
                        defaultDays = mainControl.getDefaultDays(type, interval);
                    }
                    tec.ChangePeriod(type, interval, defaultDays);
                    
                    ShowHideDataMode(type);
                }
            }
        }

        private void BuyMarket_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SellMarket_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BuyLimit_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SellLimit_Click(object sender, RoutedEventArgs e)
        {
        }

        private void CloseCall_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ClosePut_Click(object sender, RoutedEventArgs e)
        {
        }

        private void CloseAll_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DeleteAll_Click(object sender, RoutedEventArgs e)
        {
        }

        private void OrderStatus_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Profit_Click(object sender, RoutedEventArgs e)
        {
        }

        private void StopLoss_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Handles every load. The first load does the full setup: host window, bindings, draw
        /// buttons, replay of parked symbols, theme colors and tab restore. Later loads only
        /// re-enable dock mode when this instance's layout is visible and not popped out. In single
        /// mode, later loads skip that setup and just refresh dock mode. Errors are logged.
        /// </summary>
        private void main_usercontrol_Loaded(object sender, RoutedEventArgs e)
        {
        	isLoaded2 = true;
            try
            {
                if(m_sSingleMode=="Y"){
                	btn_find.Visibility=Visibility.Collapsed;
                	btn_loadchart.Visibility=Visibility.Collapsed;
                	btn_savechart.Visibility=Visibility.Collapsed;
                	// In single mode the tab header scroll area, looked up in TechTab's template,
                	// is hidden as well.
                	ScrollViewer scv2=TechTab.Template.FindName("scv",TechTab) as ScrollViewer;
                	if(scv2 != null)
                	{
                		scv2.Visibility=Visibility.Collapsed;
                	}    
                }
                if (m_sSingleMode == "Y" && m_bInitOK)
                {
                    if (!IsPopup && !string.IsNullOrWhiteSpace(m_sMyLayoutName) && dictVisibleLayout.ContainsKey(m_sMyLayoutName) && m_nDockLayoutChanging != 1)
                    {
                        foreach (var item in techlist)
                        {
                            var c = item.GetMainCtrl;
                            if (c != null)
                            {
                                c.TC_DockMode(true);
                            }
                        }
                    }
                    m_nDockLayoutChanging = 0;
                    IsDockLayoutChanging = false;
                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.FrameworkMessage, null, "DockTrader_GetLayoutName");
                    }
                    return;
                }
                
                if (!m_bInitOK)
                {
                    m_bInitOK = true;
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "Loaded");
                    // The host window is the direct parent when there is one, otherwise the
                    // framework main window.
                    if(this.Parent is System.Windows.Window)
                    {
                    	mainWindow=this.Parent as System.Windows.Window;
                    }else{
                    	mainWindow = I4Framework.Prop.MainWindow;
                    }
                    mainControl.TC_SetGlobalBinding(mainWindow, System.Windows.Controls.Control.BackgroundProperty, ValleTix.Components.GlobalSettingKey.ChartBackground);
                    mainControl.TC_SetGlobalBinding(this, System.Windows.Controls.Control.BackgroundProperty, ValleTix.Components.GlobalSettingKey.ChartBackground);
                    TechListCtrl.setMainControl(mainControl);
                    if (I4Framework.Func.GetAppCommonProperty("TechTradeMouseType", "0").ToString() != "0")
                    {
                        MouseButton_Click(null, null);
                    }
                    if (I4Framework.Func.GetAppCommonProperty("ShowTick", "0").ToString() == "1")
                    {
                        btn_TickType.Visibility = Visibility.Visible;
                    }

                    // From here on QuoteConnect messages and app-run parameters are acted on
                    // instead of being parked.
                    isLoad = true;
                    mainControl.TC_SetGlobalBinding(colorPicker,
                        Xceed.Wpf.Toolkit.ColorCanvas.SelectedColorProperty,
                        ValleTix.Components.GlobalSettingKey.DrawLineColor, new ValleTix.Components.Base.BrushToColorValueConverter());
                    // The draw-line brush is read from the first row of the global settings table,
                    // and the color picker is set from it.
                    mainControl.TC_DrawLineColor = (SolidColorBrush)mainControl.TC_GlobalSetDB.Rows[0][ValleTix.Components.GlobalSettingKey.DrawLineColor.ToString()];
                    colorPicker.SelectedColor = mainControl.TC_DrawLineColor.Color;
                    m_visible = mainControl.TC_getGlobalBinding(ValleTix.Components.GlobalSettingType.BooleanProperty, "Order_Canvas", "true")
                                    as ValleTix.Components.Base.BaseProperty<bool>;
                    System.Windows.Data.Binding mBinding = new System.Windows.Data.Binding("Value");
                    mBinding.Source = m_visible;

                    // Only line-list entries with exactly four ';'-separated fields become drawing
                    // buttons.
                    List<string> items = mainControl.TC_LoadLineList();
                    for (int i = 0; i < items.Count; i++)
                    {
                        string[] sItem = items[i].Split(';');
                        if (sItem.Length == 4)
                        {
                            AddDrawButton(sItem);
                        }

                    }

                    if (mainControl.TC_DrawLineClass(7) == null)
                    {
                        // The same reflection pattern as btn_drawLine_Click: the first dotted
                        // segment is the assembly, the full string is the type.
                        string[] sLine = "ValleTix.DrawLine.DrawPath".Split('.');
                        System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(sLine[0]);
                        Type newType = null;
                        string s = sLine[0];
                        for (int k = 1; k < sLine.Length; k++)
                        {
                            s = s + "." + sLine[k];
                        }
                        newType = assembly.GetType(s);
                        if (newType == null)
                        {
                            // This return leaves the Loaded handler entirely, so the rest of the
                            // first-load setup below is skipped, and it will not run on a later
                            // load because m_bInitOK is already set.
                            return;
                        }
                        ValleTix.DrawLine.BaseDrawLine t = System.Activator.CreateInstance(newType) as ValleTix.DrawLine.BaseDrawLine;
                        if (t != null)
                        {
                            mainControl.TC_AddLineClass(7, t);
                        }
                    }
					
                    if (mainControl.isQuoteApiConnected)
                    {
					
                        string sQuoteReady = I4Framework.Func.GetAppCommonProperty("QUOTEREADY", "I4Ready").ToString();
                        mainControl.PublicTopic(sQuoteReady, 0, "Ready");
                    
                    }
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "load:"+s_tmpSymbol);
	                // A parked symbol is replayed only while the quote API is connected and its
	                // name resolves. Parked app-run parameters are considered only when no symbol
	                // is parked.
	                if (!string.IsNullOrEmpty(s_tmpSymbol))
                    {
                       if (mainControl.isQuoteApiConnected)
                       {
	                        string tmpName = GetSymbolName(s_tmpSymbol);
	                        if (!string.IsNullOrEmpty(tmpName))
	                        {
	                        	m_symbol = s_tmpSymbol;
							    s_tmpSymbol = "";
	                        	addSymbol(tmpName);
	                        }
                       }
                    }
                    else if (m_msglist != null && m_msglist.Length > 0)
                    {
                        
                        if (mainControl.isQuoteApiConnected && mainControl.isOnSymbolLookupUpdate)
                        {
                            ChangeSymbol(m_msglist);
                        }
                        else
                        {
                            if (!m_timerChangeSymbol.IsEnabled)
                            {
                                m_timerChangeSymbol.Start();
                            }
                        }
                    }
                    // Theme colors are reset only when the extended-resource setting differs from
                    // the value recorded at the previous load. "Dark" picks the DeepColor set and
                    // anything else LightColor. The set is split on ':' and needs at least nine
                    // entries, mapped in order to the nine chart color keys.
                    lock (this) 
                    {
                        string sPreExtResources = I4Framework.Func.GetAppCommonProperty("PreAppExtendedResources", "").ToString();
                        string sCurExtResources = I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "Loaded 1 : PreAppExt=" + sPreExtResources + " AppExt=" + sCurExtResources);
                        if (!string.IsNullOrWhiteSpace(sCurExtResources) && sPreExtResources != sCurExtResources)
                        {
                        	try
                        	{
	                            string sDefColorSet = "LightColor";
	                            if (sCurExtResources == "Dark")
	                                sDefColorSet = "DeepColor";
	
	                            string sDefColors = I4Framework.Func.GetAppCommonDefaultProperty(sDefColorSet, "").ToString();
	                            string[] sColors = sDefColors.Split(':');
	                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "Loaded 2 : ColorStyle=" + sDefColorSet + " ColorValue=" + sDefColors);
	                            if (sColors.Length > 8)
	                            {
	                                SetBrushCustomProperty("ChartUpColor", sColors[0]);
	                                SetBrushCustomProperty("ChartDnColor", sColors[1]);
	                                SetBrushCustomProperty("ChartParColor", sColors[2]);
	                                SetBrushCustomProperty("ChartBackground", sColors[3]);
	                                SetBrushCustomProperty("ChartFontColor", sColors[4]);
	                                SetBrushCustomProperty("ChartBorderColor", sColors[5]);
	                                SetBrushCustomProperty("TitleColor", sColors[6]);
	                                SetBrushCustomProperty("GridLineColor", sColors[7]);
	                                SetBrushCustomProperty("CrossLineColor", sColors[8]);
	                            }
	                        }
	                        catch (Exception ex)
	                        {
	                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.StackTrace);
	                        }
	                    }
                        // The current value is recorded as the previous one so the reset runs once
                        // per change.
                        I4Framework.Func.SetAppCommonProperty("PreAppExtendedResources", sCurExtResources);
                        sPreExtResources = I4Framework.Func.GetAppCommonProperty("PreAppExtendedResources", "").ToString();
                        sCurExtResources = I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "Loaded 3 : PreAppExt=" + sPreExtResources + " AppExt=" + sCurExtResources);
                    }
                    // An empty ShowMenu restores from app properties. Otherwise the INI path comes
                    // from the parent Grid's string DataContext, or, when there is none, a new
                    // file named with this object's hash code is created and announced through
                    // DockTrader_WriteUserSetting before it is loaded.
                    m_sFrameworkShowMenu = I4Framework.Func.GetAppCommonProperty("ShowMenu", "").ToString();
                    if (string.IsNullOrEmpty(m_sFrameworkShowMenu))
	    			{
	                    LoadTabInfo();
	                }
	                else
	                { 
	                	if(this.Parent != null && this.Parent is Grid)
						{
				    		string s = (this.Parent as Grid).DataContext as string;
				    		if(!string.IsNullOrEmpty(s))
				    		{
				    			strTechChartUserSettingFilePath=s;
				    		}
				    		else
				    		{
				    			strTechChartUserSettingFilePath = I4Framework.Prop.AppUsersRootPath+"TechChartUserSetting_" + this.GetHashCode().ToString()+".ini";
				    			I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.FrameworkMessage, strTechChartUserSettingFilePath, "DockTrader_WriteUserSetting");
				    			I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "[WriteUserSetting]="+strTechChartUserSettingFilePath);
				    		}
				    		LoadUserSettingFile();
				    	}
	                }
                }
                else
                {
                		if (!IsPopup && !string.IsNullOrWhiteSpace(m_sMyLayoutName) && dictVisibleLayout.ContainsKey(m_sMyLayoutName) && m_nDockLayoutChanging != 1)
                        {
                            foreach (var item in techlist)
							{
                                var c = item.GetMainCtrl;
                                if (c != null)
                                {
                                    c.TC_DockMode(true);
                                }
							}
                        }
                }
                // Both layout-change markers are cleared after each load, and the layout name is
                // requested again while it is still unknown.
                m_nDockLayoutChanging = 0;
                IsDockLayoutChanging = false;
                if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                {
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.FrameworkMessage, null, "DockTrader_GetLayoutName");
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.StackTrace);
            }
           
        }
       /// <summary>
       /// True between Loaded and Unloaded; the dock messages change dock mode only while it is
       /// set.
       /// </summary>
       bool isLoaded2 = false;
       /// <summary>
       /// Set between DockTrader_PopupLayoutBegin and PopupLayoutEnd for this instance's layout;
       /// load and unload then leave dock mode unchanged.
       /// </summary>
       bool IsPopup = false;
       /// <summary>
       /// Set by DockTrader_LayoutChanging, and turned into m_nDockLayoutChanging by Unloaded.
       /// </summary>
       bool IsDockLayoutChanging = false;
       /// <summary>
       /// 1 after an unload during a layout change, so the next Loaded skips one dock-mode restore;
       /// that Loaded resets it to 0.
       /// </summary>
       int m_nDockLayoutChanging = 0;
        /// <summary>
        /// Turns dock mode off unless a popup or layout change is in progress. It then defers
        /// cleanup to ContextIdle and runs it only if the control has no parent by then. The
        /// cleanup unregisters all topics, clears every chart controller, hides and closes popped
        /// windows, empties both lists and forces a full collection. Cleanup errors are logged at
        /// trace level.
        /// </summary>
        private void main_usercontrol_Unloaded(object sender, RoutedEventArgs e)
        {
        	isLoaded2 = false;
            if (!IsPopup && !IsDockLayoutChanging)
            {
                foreach (var item in techlist)
				{
                        var c = item.GetMainCtrl;
                        if (c != null)
                        {
                            c.TC_DockMode(false);
                        }
				}
            }
            if (IsDockLayoutChanging)
            {
                m_nDockLayoutChanging = 1;
            }
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
            {
                try
                {
                    if (this.Parent == null)
                    {
                    	if (m_window != null)
                        {
                            m_window.Deactivated -= new EventHandler(UserControl1_Deactivated);
                        }
                        I4Framework.Func.UnRegisterMessage(this, mainControl.TC_OrderMsg);
                        I4Framework.Func.UnRegisterMessage(this, "I4_APP_RUN");
                        if (!string.IsNullOrEmpty(m_GroupName))
                        {
                            I4Framework.Func.UnRegisterMessage(this, m_GroupName);
                        }
                        I4Framework.Func.UnRegisterMessage(this, "i3SendTopic");
                        I4Framework.Func.UnRegisterMessage(this, mainControl.TC_StatusChange);
                        I4Framework.Func.UnRegisterMessage(this, "DockTrader_LastSymbol");
                        I4Framework.Func.UnRegisterMessage(this, "DockTrader_Visible");
                        I4Framework.Func.UnRegisterMessage(this, "DockTrader_Invisible");
                        I4Framework.Func.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
                        I4Framework.Func.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
                        I4Framework.Func.UnRegisterMessage(this, "DockTrader_SetLayoutName");
                        I4Framework.Func.UnRegisterMessage(this, "DockTrader_LayoutChanging");
                        foreach (TechControl tec in techlist)
                        {
                            ValleTix.Controller.MultiMainControl techMainCtrl = tec.GetMainCtrl;
                            if (techMainCtrl != null)
                            {
                                techMainCtrl.TC_Clear();
                            }
                        }
                        techlist.Clear();
                        
                        foreach (TechControl tec in poptechlist)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "ClosePoptech - Begin");
                            // The Tag was set to the chart's window by popTechWindow; the window
                            // is hidden before its controller is cleared, and closed afterwards.
                            myWindow mw = (myWindow)tec.Tag;
                            if (mw != null)
                            {
                                mw.Hide();
                            }
                            
                                ValleTix.Controller.MultiMainControl techMainCtrl = tec.GetMainCtrl;
                                if (techMainCtrl != null)
                                {
                                    techMainCtrl.TC_Clear();
                                }
                            
                            
                            if (mw != null)
                            {
                                mw.Close();
                            }
                            
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, "ClosePoptech - End");
                        }
                        poptechlist.Clear();
                        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.TRACE, this, ex.StackTrace);
                }

            }));
        }
        
    	/// <summary>
    	/// Toggles the selected chart's data mode at Send priority. It updates the button label to
    	/// the new mode, stores the mode in the INI section named by the chart's map key, and
    	/// reloads the chart. The fallback label texts are used only when the resources are
    	/// missing.
    	/// </summary>
    	private void btnDataMode_Click(object sender, RoutedEventArgs e)
    	{
    		btnDataMode.IsEnabled=false;
    		try
    		{
    			this.Dispatcher.BeginInvoke(DispatcherPriority.Send, (ThreadStart)(() =>
                {
                	TechControl tec = techlist[TechTab.SelectedIndex];
                	bool isTWF_MinK_Mode= !tec.GetMainCtrl.isTWF_MinK_Mode;
		    		tec.GetMainCtrl.isTWF_MinK_Mode =isTWF_MinK_Mode;
					if (tec.GetMainCtrl.isTWF_MinK_Mode)
	                {
	                    btnDataMode.Content = I4Framework.Func.GetResource("TechTrader.k60", "早盤");
	                }
	                else
	                {
	                    btnDataMode.Content = I4Framework.Func.GetResource("TechTrader.k61", "全時段");
	                }
	                if(!string.IsNullOrWhiteSpace(strTechChartUserSettingFilePath))
		    		{
		    			WritePrivateProfileString(ValleTix.Controller.MultiMainControl.GetSymbolMapKey(tec.m_symbol, tec.m_symbol2, tec.Formula), "TWFMinKMode", tec.GetMainCtrl.isTWF_MinK_Mode.ToString(), strTechChartUserSettingFilePath);
		    		}
	                   btn_reload_Click(null,null);
	                    btnDataMode.IsEnabled=true;
                }));
    		}
    		catch(Exception ex)
    		{
    			I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, ex.StackTrace);
    		}	
    		btnDataMode.IsEnabled=true;
    	}
    	
    	/// <summary>
    	/// Removes a closed chart from the INI file. It records the selected index and the chart
    	/// count after the close, empties the chart's section, and rewrites SymbolList without the
    	/// key. Because the stored list ends with a comma, its empty last element is written back:
    	/// "A,B,C," without "B" becomes "A,C,,", and the loaders skip blank entries. Nothing
    	/// happens without an INI path.
    	/// </summary>
    	public void RemoveSymbolFromUserSettingFile(string strSymbol)
    	{
    		if (string.IsNullOrWhiteSpace(strTechChartUserSettingFilePath))
    		{
    			return;
    		}
    		
    		WritePrivateProfileString("General", "TabSelectedIndex", TechTab.SelectedIndex.ToString(), strTechChartUserSettingFilePath);
    		// Both docked and popped charts are counted; one is subtracted for the add tab.
    		int idx = poptechlist.Count + TechTab.Items.Count - 1;
                WritePrivateProfileString("General", "ValleTixTabCount", idx.ToString(), strTechChartUserSettingFilePath);
    		WritePrivateProfileSection(strSymbol, null, strTechChartUserSettingFilePath);
    		
    		System.Text.StringBuilder strBuilder = new System.Text.StringBuilder(4096);
			GetPrivateProfileString("General", "SymbolList", "", strBuilder, 4096, strTechChartUserSettingFilePath);
			m_symbolList = strBuilder.ToString();
			string[] symbolList = m_symbolList.Split(',');
			System.Text.StringBuilder strBuilder2 = new System.Text.StringBuilder();
			foreach(string s in symbolList)
			{
				if(s != strSymbol)
				{
					strBuilder2.AppendFormat("{0},", s);
				}
			}
			WritePrivateProfileString("General", "SymbolList", strBuilder2.ToString(), strTechChartUserSettingFilePath);
    	}
    	
    	/// <summary>
    	/// Writes the INI counterpart of saveParam. Each docked and then popped chart gets a
    	/// section named by its map key holding row count, data count, kind, exchange, period,
    	/// multi-symbol parameters and index string. General.SymbolList lists those keys with
    	/// trailing commas. Nothing happens without an INI path.
    	/// </summary>
    	public void WriteUserSettingFile()
    	{
    		if (string.IsNullOrWhiteSpace(strTechChartUserSettingFilePath))
    		{
    			return;
    		}
    		int idx = poptechlist.Count + TechTab.Items.Count - 1;
                WritePrivateProfileString("General", "ValleTixTabCount", idx.ToString(), strTechChartUserSettingFilePath);
                System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();

                for (int i = 0; i < TechTab.Items.Count && i < techlist.Count; i++)
                {
                    TechControl tec = techlist[i];
                    if (tec != null)
                    {
                        // Charts never shown get a controller so their values can be read.
                        if (tec.GetMainCtrl == null)
                        {
                            tec.SetMainControl();
                        }
                        string sKey = ValleTix.Controller.MultiMainControl.GetSymbolMapKey(tec.m_symbol, tec.m_symbol2, tec.Formula);
                        strBuilder.AppendFormat("{0},", sKey);
                        WritePrivateProfileString(sKey, "RowCount", tec.getRowCnt().ToString(), strTechChartUserSettingFilePath);
                        WritePrivateProfileString(sKey, "DataCount", tec.m_day_count_minK.ToString(), strTechChartUserSettingFilePath);
                        WritePrivateProfileString(sKey, "SymbolKind", tec.m_symbolKind, strTechChartUserSettingFilePath);
                        WritePrivateProfileString(sKey, "Exchange", tec.m_exchange, strTechChartUserSettingFilePath);
                        WritePrivateProfileString(sKey, "TimeType", tec.m_type.ToString(), strTechChartUserSettingFilePath);
                        WritePrivateProfileString(sKey, "TimeInterval", tec.m_minute_interval.ToString(), strTechChartUserSettingFilePath);
                        if (tec.m_isMultiSymbol == true)
                        {
                            WritePrivateProfileString(sKey, "MultiSymbol", tec.GetMultiParam(), strTechChartUserSettingFilePath);
                        }
                        WritePrivateProfileString(sKey, "UserValleTixIndexString", tec.GetUserValleTixIndexString(), strTechChartUserSettingFilePath);
                    }
                }
                foreach (TechControl tec in poptechlist)
                {
                    if (tec != null)
                    {
                        if (tec.GetMainCtrl == null)
                        {
                            tec.SetMainControl();
                        }
                        string sKey = ValleTix.Controller.MultiMainControl.GetSymbolMapKey(tec.m_symbol, tec.m_symbol2, tec.Formula);
                        strBuilder.AppendFormat("{0},", sKey);
                        WritePrivateProfileString(sKey, "RowCount", tec.getRowCnt().ToString(), strTechChartUserSettingFilePath);
                        WritePrivateProfileString(sKey, "DataCount", tec.m_day_count_minK.ToString(), strTechChartUserSettingFilePath);
                        WritePrivateProfileString(sKey, "SymbolKind", tec.m_symbolKind, strTechChartUserSettingFilePath);
                        WritePrivateProfileString(sKey, "Exchange", tec.m_exchange, strTechChartUserSettingFilePath);
                        WritePrivateProfileString(sKey, "TimeType", tec.m_type.ToString(), strTechChartUserSettingFilePath);
                        WritePrivateProfileString(sKey, "TimeInterval", tec.m_minute_interval.ToString(), strTechChartUserSettingFilePath);
                        if (tec.m_isMultiSymbol == true)
                        {
                            WritePrivateProfileString(sKey, "MultiSymbol", tec.GetMultiParam(), strTechChartUserSettingFilePath);
                        }
                        WritePrivateProfileString(sKey, "UserValleTixIndexString", tec.GetUserValleTixIndexString(), strTechChartUserSettingFilePath);
                    }
                }
                WritePrivateProfileString("General", "SymbolList", strBuilder.ToString(), strTechChartUserSettingFilePath);
    	}
    	
    	/// <summary>
    	/// Restores tabs from the INI file. It reads the lock state, count, selected index and
    	/// SymbolList from General, then each listed section, creating or selecting tabs the way
    	/// LoadTabInfo does. The same StringBuilder is reused, and each read replaces its contents.
    	/// With no saved charts it asks the framework for the last used symbol instead.
    	/// </summary>
    	public void LoadUserSettingFile()
    	{
    		if (string.IsNullOrWhiteSpace(strTechChartUserSettingFilePath))
    		{
    			return;
    		}
			System.Text.StringBuilder strBuilder = new System.Text.StringBuilder(4096);
			GetPrivateProfileString("General", "SymbolChecked", "", strBuilder, 4096, strTechChartUserSettingFilePath);
			if (strBuilder.ToString() == "True")
	        {
	            btn_Lock.IsChecked = true;
	        }
	        else
	        {
	            btn_Lock.IsChecked = false;
	        }
			// A missing or non-numeric count parses to 0 and leads to the last-symbol request
			// below.
			GetPrivateProfileString("General", "ValleTixTabCount", "", strBuilder, 4096, strTechChartUserSettingFilePath);
			int.TryParse(strBuilder.ToString(), out m_count);
			GetPrivateProfileString("General", "TabSelectedIndex", "", strBuilder, 4096, strTechChartUserSettingFilePath);
			int.TryParse(strBuilder.ToString(), out m_tabIdx);
			GetPrivateProfileString("General", "SymbolList", "", strBuilder, 4096, strTechChartUserSettingFilePath);
			m_symbolList = strBuilder.ToString();
			string[] symbolList = m_symbolList.Split(',');
            if (m_count > 0)
            {
                isAddTab = true;
                try
                {
                    for (int i = 0; i < m_count && i < symbolList.Length; i++)
                    {
                        if (!string.IsNullOrWhiteSpace(symbolList[i]))
                        {
                        	// The multi-symbol parameters are read before it is known whether this
                        	// entry is a two-symbol chart, because subMultiSymbol needs them when
                        	// it is.
                        	GetPrivateProfileString(symbolList[i], "MultiSymbol", "", strBuilder, 4096, strTechChartUserSettingFilePath);
							string s1=strBuilder.ToString();
		                    TechControl tec = null;
		                    string[] symbolPair=symbolList[i].Split(':');
		                    if (!symbolTabMap.ContainsKey(symbolPair[0]))
		                    {
		                        if (symbolList[i].Split(';').Length > 1)
		                        {
		                            string[] ss = s1.Split('&');
		                            subMultiSymbol(ss);
		                            tec = techlist[techlist.Count - 1];
		                        }
		                        else if (symbolPair.Length>1)
		                        {
		                            tec = addTabItem(symbolPair[0], null);
		                            tec.ChangeSymbol(symbolPair[0],symbolPair[1]);
		                        }
		                        else
		                        {
		                            tec = addTabItem(symbolList[i], null);
		                            tec.ChangeSymbol(symbolList[i],GetSymbolName(symbolList[i]));
		                        }
		                    }
		                    else
		                    {
		                        // 存在者則跳到該Tab
		                        TechTab.SelectedItem = symbolTabMap[symbolPair[0]];
		                        tec = techlist[TechTab.SelectedIndex];
		                    }
		                    if(tec != null)
		                    {
		                    	// The chart is given the INI path so it can read and write its own
		                    	// settings in the same file.
		                    	tec.strUserSettingFile=strTechChartUserSettingFilePath;
		                    	GetPrivateProfileString(symbolList[i], "DataCount", "", strBuilder, 4096, strTechChartUserSettingFilePath);
								s1=strBuilder.ToString();
								if (!string.IsNullOrEmpty(s1))
		                        {
		                            tec.m_day_count_minK = int.Parse(s1);
		                            tec.m_user_days = tec.m_day_count_minK;
		                        }
		
		                    	GetPrivateProfileString(symbolList[i], "SymbolKind", "", strBuilder, 4096, strTechChartUserSettingFilePath);
								s1=strBuilder.ToString();
		                        if (!string.IsNullOrEmpty(s1))
		                        {
		                            tec.m_symbolKind = s1;
		                        }
		                        
		                    	GetPrivateProfileString(symbolList[i], "Exchange", "", strBuilder, 4096, strTechChartUserSettingFilePath);
								s1=strBuilder.ToString();
		                        if (!string.IsNullOrEmpty(s1))
		                        {
		                            tec.m_exchange = s1;
		                        }
		                        
		                    	GetPrivateProfileString(symbolList[i], "TimeType", "", strBuilder, 4096, strTechChartUserSettingFilePath);
								s1=strBuilder.ToString();
		                        if (!string.IsNullOrEmpty(s1))
		                        {
		                            tec.m_type = int.Parse(s1);
		                            tec.m_user_type = tec.m_type;
		                        }
		
		                    	GetPrivateProfileString(symbolList[i], "TimeInterval", "", strBuilder, 4096, strTechChartUserSettingFilePath);
								s1=strBuilder.ToString();
		                        if (!string.IsNullOrEmpty(s1))
		                        {
		                            // TimeType is applied before the interval, so only minute
		                            // charts keep a stored interval, with values below 1 raised to
		                            // 1, while other charts get 0.
		                            if (tec.m_type == (int)ValleTix.Components.TimePeriodType.MINUTE)
		                            {
		                                tec.m_minute_interval = int.Parse(s1);
		                                if (tec.m_minute_interval < 1)
		                                {
		                                    tec.m_minute_interval = 1;
		                                }
		                                tec.m_user_mins = tec.m_minute_interval;
		                            }
		                            else
		                            {
		                                tec.m_minute_interval = 0;
		                                tec.m_user_mins = 0;
		                            }
		                        }
		                        
		                        GetPrivateProfileString(symbolList[i], "TWFMinKMode", "", strBuilder, 4096, strTechChartUserSettingFilePath);
								s1=strBuilder.ToString();
								// The data mode is restored only for minute charts whose stored
								// value is exactly "True".
								if(s1 == "True" && tec.m_type == (int)ValleTix.Components.TimePeriodType.MINUTE)
								{
									tec.isTWF_MinK_Mode=true;
								}
		
		                    	GetPrivateProfileString(symbolList[i], "RowCount", "", strBuilder, 4096, strTechChartUserSettingFilePath);
		                        // int.Parse throws on a missing RowCount, since the read returns
		                        // an empty string; the catch below logs it and stops restoring
		                        // further charts.
		                        tec.m_rowcnt = int.Parse(strBuilder.ToString());
		                        
		                    	GetPrivateProfileString(symbolList[i], "UserValleTixIndexString", "", strBuilder, 4096, strTechChartUserSettingFilePath);
								s1=strBuilder.ToString();
								if(!string.IsNullOrEmpty(s1))
								{
									tec.RestoreUserValleTixIndexSting(s1);
								}
	                    	}
                    	}
                    }
                }
                catch (Exception w)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.FATAL, this, w.StackTrace);
                }

                // The saved tab is selected when it is a chart tab and not already selected;
                // otherwise the combo is synced directly because no selection change will fire.
                if (TechTab.SelectedIndex != m_tabIdx && (m_tabIdx + 1) < TechTab.Items.Count)
                {
                    TechTab.SelectedIndex = m_tabIdx;
                }
                else
                {
                    if (m_tabIdx != -1)
                    {
                        TechControl tec =techlist[m_tabIdx];
                        if (tec.m_type == (int)ValleTix.Components.TimePeriodType.MINUTE)
                        {
                            cboMinsType.SelectedIndex = minsList.IndexOf(tec.m_minute_interval);
                        }
                        else
                        {
                            cboMinsType.SelectedIndex = minsList.Count + tec.m_type;
                        }
                    }
                }
                isAddTab = false;
            }
            else
            {
            	// Registering before sending ensures the reply, DockTrader_LastSymbol, is
            	// received; that handler unregisters again after its first message.
            	I4Framework.Func.RegisterMessage(this, "DockTrader_LastSymbol");
            	I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.FrameworkMessage, null, "DockTrader_RequestLastSymbol");
            }
    	}
        #endregion  

    }
}
