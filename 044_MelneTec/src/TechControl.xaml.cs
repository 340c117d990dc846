/*
 * Hosts one chart view: a MultiMainControl is built lazily when the control first loads,
 * configured from the header string on the enclosing UserControl1's parent Grid, wired to the
 * child techControl, scrollbar and a time scale, and then asked for bar data. ChangeSymbol,
 * ChangePeriod and the other public calls forward settings to that chart, and OnFrameworkMessageEx
 * reacts to the topics it publishes. A background thread drains reloadCollection and runs the
 * chart's recovery on the UI thread, folding queued TechReload requests together. TC_Close ends
 * the thread, unregisters the topics and drops the chart.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValleTix.Components.Base;
using ValleTix.Controller;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Threading;

namespace MelneTec
{
    /// <summary>
    /// Interaction logic for TechControl.xaml
    /// </summary>
    public partial class TechControl : System.Windows.Controls.UserControl, ValleTix.Controller.RecoverInterface
    {
        /// <summary>
        /// Null until SetMainControl builds the chart on first load, and null again after TC_Close;
        /// setLineType, SetZoomInOut, KeyRight and KeyLeft use it without a check, so they need the
        /// chart to exist.
        /// </summary>
        private MultiMainControl mainControl = null;
        public MultiMainControl GetMainCtrl
        {
            get
            {
                return this.mainControl;
            }
        }
        public UserControl1 m_parent = null;
        public int m_views = 0;
        public int m_rowcnt = 0;
        /// <summary>
        /// Prefixed to the chart's file name (for example, index 2 gives "2MelneTec"), so
        /// side-by-side charts keep separate saved settings.
        /// </summary>
        public int m_Fileindex = 0;//辨識Com_多K圖並排檔案存檔用的Index
        public int m_user_type
        { get; set; }//工具列選擇時間
        public int m_user_mins
        { get; set; }
        public int m_user_days
        { get; set; }
        /// <summary>
        /// False until the chart exists and reports its bar data loaded; SetMainControl reads the
        /// same chart flag to decide whether a repeat call redraws.
        /// </summary>
        public bool TC_IsKDataReady
        {
            get
            {
                return mainControl != null && mainControl.TC_IsKDataReady;
            }
        }
        /// <summary>
        /// Reload requests; the item value is ignored. TechReload adds, setReolad takes, and
        /// TC_Close completes adding so the taking thread can end.
        /// </summary>
        public BlockingCollection<int> reloadCollection = new BlockingCollection<int>();
        public bool m_isMultiSymbol = false;

        private int count1 = 0;
        private int count2 = 0;
        public string m_symbol = "";
        public string m_symbolname = "";
        public string m_symbol2 = "";
        public string m_symbolNmae2 = "";
        public int m_type = Global.K_MIN;
        public int m_minute_interval = 1;
        public int m_day_count_minK = 5;
        public string customFileName = "";


        public string m_symbolKind = "";
        public string s_loadPath = "";
        public string Formula = "";
        string s_decimal = "";
        /// <summary>
        /// Cap on symbols per chart; ChangeSymbol refuses new symbols once TC_symbolList holds this
        /// many.
        /// </summary>
        int symbolMaxCount = 6;
        public TechControl()
        {
            InitializeComponent();
            // Building waits for Loaded because SetMainControl walks the visual tree up to
            // UserControl1, which is only reachable once the control is placed.
            this.Loaded += TechControl_Loaded;
            // The consumer is a background thread, so it never keeps the process alive; it runs
            // until TC_Close completes reloadCollection.
            Thread newThread = new Thread(setReolad);
            newThread.IsBackground = true;
            newThread.Start();
            m_user_type = Global.K_MIN;
            m_user_mins = 1;
            m_user_days = 5;
        }

        /// <summary>
        /// TryTake blocks until a request arrives and returns false only once adding is completed
        /// and the queue is empty, which ends the loop. Recovery runs only when a take leaves the
        /// queue empty, so requests that pile up during a recovery collapse: with four waiting, the
        /// first three takes are skipped and only the fourth runs TC_forceRecovery.
        /// </summary>
        private void setReolad()
        {
            while (true)
            {
                int req;
                if (!reloadCollection.TryTake(out req, Timeout.Infinite))
                    return;
                if (reloadCollection.Count <= 0)
                {
                    // Wait blocks this thread until the UI thread finishes the recovery, so
                    // recoveries never overlap; the 30 ms sleep lets further requests gather
                    // before the next take.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(
                        () =>
                        {
                            mainControl.TC_forceRecovery();
                        })).Wait();
                    Thread.Sleep(30);
                }
            }
        }

        private void reDrawValleTix()
        {
            this.mainControl.GetViewMaxMin();
            this.mainControl.QuoteDataDrawTechs(true, false);
        }

        /// <summary>
        /// After TC_Close has completed the collection, requests are dropped instead of Add
        /// throwing.
        /// </summary>
        public void TechReload()
        {
            if (!reloadCollection.IsAddingCompleted)
                reloadCollection.Add(1);
        }

        public int getRowCnt()
        {
            if (mainControl != null)
            {
                return mainControl.TC_ValleTixRowCount;
            }

            //for 第一次unLoad要取得技術指標Row數量
            return 2;
        }

        public BaseControl GetMainKBarChart()
        {
            if (mainControl == null)
            {
                return null;
            }
            return mainControl.TC_GetMainKBar(0);
        }

        public void setLineType(int itype)
        {
            this.mainControl.TC_DrawLineType = itype;
        }

        /// <summary>
        /// Switches the chart to a new symbol with the current period settings. A symbol the chart
        /// already holds is ignored, as is any new one once six are held: with five loaded a new
        /// one is accepted, with six it is not. Without a chart only m_symbol and m_symbolname are
        /// stored and no data is requested. Afterwards SetMainControl, finding the chart present,
        /// only redraws if data is already ready.
        /// </summary>
        public void ChangeSymbol(string symbol, string sname = "")
        {
            if (mainControl != null && (mainControl.TC_symbolList.Contains(symbol) || mainControl.TC_symbolList.Count >= this.symbolMaxCount))//預防出現多個重複symbol
            {
                return;
            }
            m_symbol = symbol;
            m_symbolname = sname;
            if (this.mainControl != null)
            {
                if (mainControl.TC_symbolList.Count >= this.symbolMaxCount)
                {
                    return;
                }
                this.mainControl.TC_SymbolName = m_symbolname;
                Func.SendMessage(this, MessageType.Global, "Command:" + m_symbol, mainControl.TC_StatusChange);
                Func.SystemLogger(LogStatus.Basic, this, "ChangeSymbol Symbol:" + symbol);
                this.mainControl.TC_GetKData(m_symbol, mainControl.TC_start_date_k, mainControl.TC_ViewsCount, m_type, 0, m_minute_interval, m_day_count_minK);
                this.SetMainControl();
            }
        }



        /// <summary>
        /// typeCnt is kept as m_minute_interval only for minute bars and stored as 0 for other
        /// types, while the typeCnt argument itself is what TC_GetKData receives. For example
        /// ChangePeriod(Global.K_MIN, 5, 3) stores interval 5 and day count 3. Any exception is
        /// logged with its stack trace and not rethrown.
        /// </summary>
        public void ChangePeriod(int type, int typeCnt = 0, int dayCnt = 0, bool IscboMins = false)
        {
            Func.SystemLogger(LogStatus.Basic, this, "Enter Chage Period");
            try
            {
                Func.SystemLogger(LogStatus.Basic, this, "changePeriod:" + dayCnt.ToString());
                m_type = type;
                m_day_count_minK = dayCnt;
                if (m_type == Global.K_MIN)
                {
                    m_minute_interval = typeCnt;
                }
                else
                {
                    m_minute_interval = 0;
                }
                if (this.mainControl != null)
                {
                    Func.SendMessage(this, MessageType.Global, "ChangMins", mainControl.TC_StatusChange);
                    this.mainControl.TC_SymbolName = m_symbolname;
                    Func.SystemLogger(LogStatus.Basic, this, "changePeriod Symbol:" + m_symbol);
                    this.mainControl.TC_GetKData(m_symbol, mainControl.TC_start_date_k, mainControl.TC_ViewsCount, m_type, 0, typeCnt, dayCnt, IscboMins);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Basic, this, e.StackTrace);
            }
        }

        /// <summary>
        /// CompleteAdding comes first so the reload thread ends even when no chart was built.
        /// Teardown runs under a lock on TC_allDataList, and mainControl is checked again inside it
        /// so a second TC_Close that waited on the lock returns instead of using a null chart.
        /// </summary>
        public void TC_Close()
        {
            reloadCollection.CompleteAdding();
            if (this.mainControl == null)
            {
                return;
            }
            lock (this.mainControl.TC_allDataList)
            {
                try
                {
                    Func.SystemLogger(LogStatus.Basic, this, "TechControl_Close");
                    if (this.mainControl == null)
                    {
                        return;
                    }
                    // These are the same six topics SetMainControl registers.
                    Func.UnRegisterMessage(this, this.mainControl.TC_OrderMsg);
                    Func.UnRegisterMessage(this, this.mainControl.TC_ChangeSlider);
                    Func.UnRegisterMessage(this, this.mainControl.TC_CloseLoading);
                    Func.UnRegisterMessage(this, this.mainControl.TC_StatusChange);
                    Func.UnRegisterMessage(this, "TopicForAddTechIndex");
                    Func.UnRegisterMessage(this, "TopicForKBarSetting");
                    this.mainControl.MainWindow_Closing(null, null);
                    techControl.TC_Clear(0);
                    techControl = null;
                    this.Loaded -= TechControl_Loaded;
                    scrollbar.TC_Clear();
                    scrollbar = null;
                    m_parent = null;
                    mainControl.TC_Clear();
                    mainControl = null;
                }
                catch (Exception e)
                {
                    Func.SystemLogger(LogStatus.Error, this, e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Messages are ignored while the control is hidden. A slider message "DataCount:120:80"
        /// sets count1 to 120 and count2 to 80; a first count of 0 changes nothing, and when
        /// m_views differs from count2 it becomes the smaller of the two, 80 here. Malformed
        /// numbers make int.Parse throw, and the catch logs them.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            if (this.IsVisible == false) return;
            try
            {
                var groupString = Group as string;
                if (groupString == mainControl.TC_ChangeSlider)
                {
                    string datacount = MsgData.ToString();
                    if (datacount.StartsWith("DataCount"))
                    {
                        string[] axisdata = datacount.Split(':');
                        count1 = int.Parse(axisdata[1]);
                        count2 = int.Parse(axisdata[2]);
                        if (count1 == 0)
                        {
                            return;
                        }
                        //避免分鐘線panel增減時assign的數值與DataCount不一致
                        if (m_views != count2)
                        {
                            if (count1 > count2) { m_views = count2; }
                            else { m_views = count1; }
                        }
                    }
                }
                else if (groupString == mainControl.TC_StatusChange)
                {
                    if (MsgData.ToString().StartsWith("DeleteRow"))
                    {

                    }
                }
                else if (groupString == mainControl.TC_CloseLoading)
                {
                    Func.SystemLogger(LogStatus.Basic, this, "Loading Hidden");
                    techControl.loadingIndicator.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// The formula is always stored, so GetMultiParam and a later chart build can use it; it
        /// reaches an existing chart now only in multi-symbol mode.
        /// </summary>
        public void SetOprate(string Formula)
        {
            this.Formula = Formula;
            if (mainControl != null && this.m_isMultiSymbol == true)
            {
                mainControl.TC_setOprate(Formula, s_decimal);
            }
        }
        public void SetZoomInOut(int value)
        {
            if (value != 0)
            {
                this.mainControl.TC_KeyRL.Add(value);
            }
        }

        public void KeyRight()
        {
            this.mainControl.KeyRight();
        }

        public void KeyLeft()
        {
            this.mainControl.KeyLeft();
        }

        /// <summary>
        /// Builds "#1&amp;formula&amp;decimal&amp;1&amp;type&amp;interval&amp;symbol&amp;symbol2".
        /// Type is "D" only for day bars; every other type, week and month included, gives "m".
        /// Formula "A-B", s_decimal "2", minute bars at interval 5 and symbols "X" and "Y" give
        /// "#1&amp;A-B&amp;2&amp;1&amp;m&amp;5&amp;X&amp;Y".
        /// </summary>
        public string GetMultiParam()
        {
            string strType = "m";//Tick或分K
            if (m_type == Global.K_DAY)
            {
                strType = "D";
            }
            return string.Format("#1&{0}&{1}&1&{2}&{3}&{4}&{5}", Formula, s_decimal, strType, m_minute_interval, m_symbol, m_symbol2);
        }

        /// <summary>
        /// Builds the chart on the first successful call, later only redraws when data is ready.
        /// Does nothing when closing or before m_parent is set. The header is '|'-separated: part 0
        /// is a comma-separated symbol list (empty falls back to the MelneTec_SymbolList property),
        /// part 2 if present is the minute combo index. Header "A,B|x|3" selects combo index 3 and
        /// requests data for "A" only. An exception before the chart is created leaves mainControl
        /// null, so the next Loaded retries.
        /// </summary>
        public void SetMainControl(bool isCloseing = false)
        {
            if(isCloseing)
            {
                return;
            }
            if (this.m_parent == null)
            {
                return;
            }
            lock (this.m_parent)
            {
                try
                {
                    if (this.mainControl == null)
                    {
                        string header = (((UserControl1)FindParentUserControl1(this)).Parent as Grid).DataContext as string;
                        string[] symbols = header.Split('|');
                        string SerchInfo = symbols[0];
                        if (SerchInfo == string.Empty)
                        {
                            SerchInfo = Func.GetAppCommonProperty("MelneTec_SymbolList", "").ToString();
                        }
                        customFileName = "MelneTec";
                        mainControl = new MultiMainControl(header, "Chart");
                        mainControl.m_parent = this;
                        mainControl.Name = customFileName;
                        mainControl.m_Name = mainControl.Name;
                        mainControl.TC_customFileName = m_Fileindex.ToString() + customFileName;
                        mainControl.TC_ContainerType = 2;
                        mainControl.TC_isNormalType = true;

                        //設定分K下拉初始值
                        if (symbols.Length > 2)
                        {
                            ((UserControl1)FindParentUserControl1(this)).cboMinsType.SelectedIndex = int.Parse(symbols[2]);
                        }

                        // Non-minute types read DDefaultDay (default 365), minute bars read
                        // mDefaultDay (default 5); either replaces any earlier m_day_count_minK.
                        if (this.m_type != Global.K_MIN)
                        {
                            m_day_count_minK = Convert.ToInt32(Func.GetAppCommonProperty("DDefaultDay", "365").ToString());
                        }
                        else
                        {
                            m_day_count_minK = Convert.ToInt32(Func.GetAppCommonProperty("mDefaultDay", "5").ToString());
                        }
                        if (m_rowcnt > 0)
                            this.mainControl.TC_ValleTixRowCount = m_rowcnt;

                        // The child techControl and scrollbar share this one chart instance, and
                        // techControl takes its container type from it.
                        this.techControl.s_loadPath = this.s_loadPath;
                        this.techControl.setMainControl(this.mainControl);
                        this.techControl.itype = this.mainControl.TC_ContainerType;

                        this.scrollbar.setMainControl(this.mainControl);
                        var timeLineStyle = Func.GetResource("MelneTec.TimeLine.Canvas") as Style;

                        this.mainControl.AddTimeScale(main_grid, timeLineStyle, 2);
                        
                        Func.RegisterMessage(this, this.mainControl.TC_ChangeSlider);
                        Func.RegisterMessage(this, this.mainControl.TC_StatusChange);
                        Func.RegisterMessage(this, this.mainControl.TC_OrderMsg);
                        Func.RegisterMessage(this, this.mainControl.TC_CloseLoading);
                        Func.RegisterMessage(this, "TopicForAddTechIndex");
                        Func.RegisterMessage(this, "TopicForKBarSetting");
                        setLineType(m_parent.m_lineType);
                        this.mainControl.RestoreCustSetting();
                        if (m_parent.GetType() == typeof(UserControl1))
                        {
                            if (this.mainControl != null)
                            {
                                this.mainControl.isTWF_MinK_Mode = false;
                            }
                        }
                        this.mainControl.TC_setOprate(Formula, s_decimal);
                        this.mainControl.TC_SymbolName = m_symbolname;
                        // Only the first comma-separated entry is requested, with TC_defaultViews
                        // rather than the TC_ViewsCount that ChangeSymbol uses; an empty first
                        // entry requests nothing.
                        if (!string.IsNullOrEmpty(SerchInfo.Split(',')[0]))
                        {
                            Func.SendMessage(this, MessageType.Global, "Command:" + SerchInfo.Split(',')[0], mainControl.TC_StatusChange);
                            Func.SystemLogger(LogStatus.Basic, this, "load-changePeriod:" + m_day_count_minK.ToString());
                            this.mainControl.TC_GetKData(SerchInfo.Split(',')[0], mainControl.TC_start_date_k, mainControl.TC_defaultViews, m_type, 0, m_minute_interval, m_day_count_minK);
                        }
                    }
                    else if (this.mainControl.TC_IsKDataReady)
                    {
                        this.reDrawValleTix();
                    }
                }
                catch (Exception e)
                {
                    Func.SystemLogger(LogStatus.Error, this, e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Walks up one visual parent at a time until a type named exactly MelneTec.UserControl1
        /// appears, so a subclass does not match; returns null at the root of the tree.
        /// </summary>
        public static DependencyObject FindParentUserControl1(DependencyObject child)
        {

            DependencyObject parent = VisualTreeHelper.GetParent(child);
            if (parent == null)
                return null;

            if (parent.GetType().ToString() == "MelneTec.UserControl1")
            {
                return parent;
            }
            else
            {
                return FindParentUserControl1(parent);
            }
        }
        private void TechControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            SetMainControl();
        }
    }
}
