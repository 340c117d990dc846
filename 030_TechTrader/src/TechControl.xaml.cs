/*
 * Hosts one chart panel: a controller object is built on the first Loaded that has a parent
 * UserControl1, wired to the row, realtime, scrollbar and time-scale parts, and asked for K data
 * for the current symbol and period. Public methods pass symbol, period, formula, zoom and key
 * actions to that controller. Reload requests go into a blocking queue that a background thread
 * drains, running one recovery at a time on the UI thread. Symbol and period fields are shared
 * between the setters and creation: values set before the controller exists are used when it is
 * built. TC_Close ends the queue, unregisters messages and sets the controller to null.
 */
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using I4Framework;
using ValleTix.Controller;
using ValleTix.Components;
using ValleTix.Components.Base;
using TechApp;

namespace TechTrader
{
    /// <summary>
    /// TechControl.xaml 的互動邏輯
    /// </summary>
    public partial class TechControl : UserControl , RecoverInterface
    {
        /// <summary>
        /// Chart controller created by SetMainControl and set to null by TC_Close; TC_Close also
        /// locks on it.
        /// </summary>
        private ValleTix.Controller.MultiMainControl mainControl;

        //傳入Trader screen 2下單
        public ValleTix.Controller.MultiMainControl GetMainCtrl
        {
            get
            {
                return mainControl;
            }
        }
        //for Trader ShowLargerWindow contorl
        public UserControl1 m_parent = null;

        /// <summary>
        /// Set in the constructor to 4, 1 and 5, the same values that m_type, m_minute_interval and
        /// m_day_count_minK start with.
        /// </summary>
        public int m_user_type { get; set; }
        public int m_user_mins { get; set; }
        public int m_user_days { get; set; }

        //----------------------------for ShowLargerWindow contorl recover------
        public BlockingCollection<int> reloadCollection = new BlockingCollection<int>();
        
        //------------------------
        public string m_symbol = "";
        public string m_symbolname = "";
        public string m_exchange = "";
        public string m_symbol2 = "";
        public string m_symbolNmae2 = "";
        public int m_views = 0;
        /// <summary>
        /// 4 means minute bars: ChangePeriod keeps the minute interval only for 4, SetMainControl
        /// reads "mDefaultDay" only for 4, and GetMultiParam writes "D" only for 0 and "m" for
        /// every other value.
        /// </summary>
        public int m_type = 4;
        public int m_minute_interval = 1;
        /// <summary>
        /// Number of days of history passed to TC_GetKData; SetMainControl replaces it with an app
        /// property when it builds the controller.
        /// </summary>
        public int m_day_count_minK = 5;

        /// <summary>
        /// Copied into the controller's row count at creation only when positive; 0 keeps the
        /// controller's own count.
        /// </summary>
        public int m_rowcnt = 0;
        /// <summary>
        /// Prefix of the controller's file name, so index 0 gives "0TechTrader".
        /// </summary>
        public int m_Fileindex = 0;
        public string strUserSettingFile = "";
        public string customFileName = "";
        public string m_symbolKind = "";

        /// <summary>
        /// Handed to the row control before it binds to the controller.
        /// </summary>
        public string s_loadPath = "";

        /// <summary>
        /// Reports false until the controller exists and again after TC_Close.
        /// </summary>
        public bool TC_IsKDataReady
        {
            get
            {
                if (mainControl != null)
                {
                    return mainControl.TC_IsKDataReady;
                }
                else
                {
                    return false;
                }
            }
        }
        
        /// <summary>
        /// Copied to the controller at creation, then forced to false if the parent says the symbol
        /// pair is not a TWF symbol.
        /// </summary>
        public bool isTWF_MinK_Mode = false;
	    /// <summary>
	    /// SetOprate sends the formula to a live controller only when this is true; in every case
	    /// the formula is still applied at creation.
	    /// </summary>
	    public bool m_isMultiSymbol = false;
        /// <summary>
        /// The reload thread starts at once and blocks on the empty queue until TechReload or
        /// TC_Close. It is a background thread, so it does not keep the process alive.
        /// </summary>
        public TechControl()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(TechControl_Loaded);
            btn_add.Click += new RoutedEventHandler(btn_add_Click);
            new Thread(setReolad) { IsBackground = true }.Start();

            m_user_type = 4;
            m_user_mins = 1;
            m_user_days = 5;


        }

        /// <summary>
        /// Also called directly, with null arguments, by the TopicForAddTechIndex handler so that a
        /// new row exists before an indicator is added.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            valleTixControl.addRow(false);
        }

        /// <summary>
        /// Background loop that turns queued reload requests into one forced recovery on the UI
        /// thread. TryTake blocks until a request arrives or the queue is closed; if more requests
        /// are still queued, this one is dropped so a burst of clicks causes a single redraw.
        /// </summary>
        private void setReolad()
        {
            while (true)
            {
                int req;
                if (!reloadCollection.TryTake(out req, Timeout.Infinite))
                    return;
                if (reloadCollection.Count > 0)   //連點忽略
                    continue;
                // Wait() holds the worker until the dispatcher has run the recovery, so recoveries
                // never overlap; the 30 ms sleep then spaces out the ones that follow.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate ()
                {
                    mainControl.TC_forceRecovery();
                }).Wait();
                Thread.Sleep(30);
            }
        }
        /// <summary>
        /// Recomputes the view range before redrawing the technical charts, without fetching new
        /// data.
        /// </summary>
        private void reDrawValleTix()
        {
            mainControl.GetViewMaxMin();
            mainControl.QuoteDataDrawTechs();
        }
        public string GetDefaultValleTix()
        {
            return valleTixControl.GetDefaultValleTix();
        }
        public string GetUserValleTixIndexString()
        {
            return valleTixControl.GetUserValleTixIndexString();
        }
        /// <summary>
        /// Only stores the string on the row control; nothing is redrawn here.
        /// </summary>
        public void RestoreUserValleTixIndexSting(string strUserValleTixIndexString)
        {
            valleTixControl.strUserValleTixIndexString = strUserValleTixIndexString;
        }
        /// <summary>
        /// Does nothing except log when either control is missing, for example after TC_Close. The
        /// file name is set before saving, so idx 2 saves under "2TechTrader".
        /// </summary>
        public void SaveAppStatus(int idx, string spath = "")
        {
            if (mainControl == null || valleTixControl == null)
            {
                Func.SystemLogger(Define.LogStatus.Info, this, "SaveAppStatus null");
                return;
            }
            mainControl.TC_customFileName = idx.ToString() + customFileName;
            valleTixControl.saveTechRow(spath);
        }
        /// <summary>
        /// 為recoery跳板「ShowLargerWindow」 立即重畫
        /// </summary>
        public void TechReload()
        {
            // After CompleteAdding, Add would throw, so requests made after TC_Close are dropped.
            if (!reloadCollection.IsAddingCompleted)
                reloadCollection.Add(1);
        }
        /// <summary>
        /// Returns 2 when no controller exists.
        /// </summary>
        public int getRowCnt()
        {
            if (mainControl != null)
            {
                return mainControl.TC_ValleTixRowCount;
            }
            return 2;
        }

        public BaseControl GetMainKBarChart()
        {
            if (mainControl == null)
                return null;
            return mainControl.TC_GetMainKBar();
        }
        public void setLineType(int itype)
        {
            mainControl.TC_DrawLineType = itype;
        }
        /// <summary>
        /// An empty symbol or the current symbol is ignored. The new symbol is stored even without
        /// a controller, so a later SetMainControl loads it. With a controller, the change is
        /// announced on the status topic and data is fetched with the default view count and the
        /// current period.
        /// </summary>
        public void ChangeSymbol(string symbol, string sname = "")
        {

            if (symbol != "")
            {
                if (m_symbol != symbol)
                {
                    m_symbol = symbol;
                    m_symbolname = sname;
                    if (mainControl != null)
                    {
                        mainControl.TC_SymbolName = m_symbolname;
                        Func.SendMessage(this, Define.MessageType.Command, "Command:" + m_symbol, mainControl.TC_StatusChange);
                        Func.SystemLogger(Define.LogStatus.Info, this, "ChangeSymbol Symbol:" + symbol);
                        mainControl.TC_GetKData(symbol, mainControl.TC_start_date_k, mainControl.TC_defaultViews, m_type, 0, m_minute_interval, m_day_count_minK);
                    }
                }
            }
        }
        // 變更週期
        public void ChangePeriod(int type, int typeCnt = 0, int dayCnt = 0)
        {
            // The period is stored even without a controller. ChangePeriod(4, 5, 3) gives minute
            // interval 5 and 3 days; ChangePeriod(0, 5, 365) gives interval 0. Drawn lines are
            // saved and cleared before the fetch, and the fetch keeps the current view count.
            Func.SystemLogger(Define.LogStatus.Info, this, "changePeriod:" + dayCnt.ToString());
            m_type = type;
            m_day_count_minK = dayCnt;
            if (m_type == 4)
            {
                m_minute_interval = typeCnt;
            }
            else
            {
                m_minute_interval = 0;
            }
            if (mainControl != null)
            {
                Func.SendMessage(this, Define.MessageType.Command, "ChangMins", mainControl.TC_StatusChange);
                mainControl.TC_SymbolName = m_symbolname;
                mainControl.TC_SaveDrawLine();
                mainControl.TC_drawLineClear();
                Func.SystemLogger(Define.LogStatus.Info, this, "changePeriod Symbol:" + m_symbol);
                mainControl.TC_GetKData(m_symbol, mainControl.TC_start_date_k, mainControl.TC_ViewsCount, m_type, 0, typeCnt, dayCnt, m_symbol2);
            }
        }
        //---------------------------------------------------------------------
        //關閉Check主控項釋放
        public void TC_Close()
        {
            // Completing the queue first ends the reload thread even when no controller was ever
            // built.
            reloadCollection.CompleteAdding();
            if (mainControl == null)
                return;
            // Null is checked again inside the lock because another TC_Close may have cleared the
            // controller while this one waited.
            lock (mainControl)
            {
                try
                {
                    Func.SystemLogger(Define.LogStatus.Info, this, "TechControl_Close");
                    if (mainControl == null)
                        return;
                    // Removes the five topics registered in SetMainControl.
                    Func.UnRegisterMessage(this, mainControl.TC_OrderMsg);
                    Func.UnRegisterMessage(this, mainControl.TC_ChangeSlider);
                    Func.UnRegisterMessage(this, mainControl.M_StatusChange);
                    Func.UnRegisterMessage(this, "TopicForAddTechIndex");
                    Func.UnRegisterMessage(this, "TopicForKBarSetting");


                    mainControl.MainWindow_Closing(null, null);

                    valleTixControl.TC_Clear(0);
                    valleTixControl = null;

                    // Removing a new delegate instance works because delegates compare equal by
                    // target and method.
                    this.Loaded -= new RoutedEventHandler(TechControl_Loaded);
                    btn_add.Click -= new RoutedEventHandler(btn_add_Click);

                    scrollbar.TC_Clear();
                    scrollbar = null;
                    rtControl = null;
                    m_parent = null;
                    mainControl.TC_Clear();
                    mainControl = null;
                }
                catch (Exception e)
                {
                    // Exceptions are logged and swallowed; references cleared before the throw
                    // stay cleared.
                    Func.SystemLogger(Define.LogStatus.Exception, this, e.StackTrace);
                }
            }

        }

        int count1;
        int count2;
        /// <summary>
        /// Messages are ignored while the control is hidden. If the controller is null, reading its
        /// topic names throws, and the catch at the end logs it.
        /// </summary>
        public void OnFrameworkMessageEx(Object sender, Define.MessageType MsgType, Object MsgData, Object Group)
        {
            if (this.IsVisible == false)
            {
                return;
            }
            try
            {
                string grp = Group as string;
                if (grp == mainControl.TC_ChangeSlider)
                {
                    string obj = MsgData.ToString();
                    if (obj.StartsWith("DataCount"))
                    {
                        // "DataCount:300:120" gives count1 300 and count2 120; m_views differs
                        // from 120, so it becomes the smaller value, 120. A count1 of 0 leaves
                        // m_views unchanged.
                        string[] objStr = obj.Split(':');
                        count1 = int.Parse(objStr[1]);
                        count2 = int.Parse(objStr[2]);

                        if (count1 == 0) return;
                        if (m_views != count2)
                        {
                            if (count1 > count2)
                                m_views = count2;
                            else
                                m_views = count1;
                        }
                    }

                }
                else if (grp == mainControl.TC_StatusChange)
                {
                    // Turns the add button back on, which TechControl_Loaded disables at 11 rows.
                    if (MsgData.ToString().StartsWith("DeleteRow"))
                    {
                        if (btn_add.IsEnabled == false)
                        {
                            btn_add.IsEnabled = true;
                        }
                    }
                }
                else if (grp == "TopicForAddTechIndex") //副圖快速鍵 雙擊、dragdrop
                {
                    ListBoxItem listbox = MsgData as ListBoxItem;
                    Window pw = Window.GetWindow(this);
                    // Only the TechControl whose hash code the list box stored on double-click
                    // acts; every other panel returns.
                    if (TechListBox.Global.techControlHashCode != this.GetHashCode().ToString()) //同個畫面的副圖,必須lock住hashcode
                        return;
                    if (btn_add.IsEnabled == false)
                        return;
                    if (listbox != null)
                    {
                        // Item tags begin with the list's group key. A tag starting "0" is added
                        // to the existing chart, and any other key first adds a new row.
                        if (listbox.Tag.ToString().Substring(0, 1) != "0")
                        {
                            btn_add_Click(null, null);  //新增副圖
                        }
                        //快速「鍵」
                        valleTixControl.AddTechIndex(listbox);
                        return;

                    }
                }
                else if (grp == "TopicForKBarSetting") //回到比較大的畫面容器control replace TechControl在recovery後 Realtime壓線問題
                {
                    // Redraws only when the message carries a controller other than this panel's
                    // own.
                    ValleTix.Controller.MultiMainControl obj = MsgData as ValleTix.Controller.MultiMainControl;
                    if (obj != null)
                    {
                        if (mainControl != obj)
                        {
                            reDrawValleTix();
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ee.StackTrace);
            }
        }
        
        //---------------------------------------------------------------------
        public String Formula = "";
        /// <summary>
        /// Sent with Formula to the controller and into GetMultiParam.
        /// </summary>
        private String s_decimal = "";
        //傳入trader set OprateStirng
        public void SetOprate(string Formula)
        {
            // The formula is always stored, so SetMainControl can apply it when it builds the
            // controller.
            this.Formula = Formula;

            if (m_isMultiSymbol == true)
            {
                if (mainControl != null)
                {
                    mainControl.TC_setOprate(Formula, s_decimal);
                }
            }
        }

        //傳入Trader set 放大縮小 
        public void SetZoomInOut(int value)
        {
            // Zero is ignored; other values go onto the controller's TC_KeyRL collection.
            if(value!=0)
                mainControl.TC_KeyRL.Add(value);
        }

        /// <summary>
        /// These key actions go straight to the controller, so they need it to exist: after
        /// SetMainControl and before TC_Close.
        /// </summary>
        public void SetDelete()
        {
            mainControl.Delete_Key();
        }
        public void KeyRight()
        {
            mainControl.KeyRight();
        }

        public void KeyLeft()
        {

            mainControl.KeyLeft();
        }
        /// <summary>
        /// With Formula "A-B", s_decimal "2", m_type 4, interval 1, symbols "X" and "Y", the result
        /// is "#1&amp;A-B&amp;2&amp;1&amp;m&amp;1&amp;X&amp;Y".
        /// </summary>
        public string GetMultiParam()
        {
            string sType = "m";
            if (m_type == 0)
                sType = "D";

            string strMultiParam = String.Format("#1&{0}&{1}&1&{2}&{3}&{4}&{5}",
                        Formula,
                        s_decimal,
                        sType,
                        m_minute_interval,
                        m_symbol,
                        m_symbol2);
            return strMultiParam;
        }
        //---------------------------------------------------------------------
        public void SetMainControl(bool isCloseing = false)
        {
            // Returns without building anything when closing or when m_parent has not been set.
            // Otherwise it locks on the parent.
            if(isCloseing == true)
                return;
            if (m_parent == null)
                return;
            lock (m_parent)
            {
                try
                {
                    // Only the first successful call builds the controller; later calls just
                    // redraw, and only once data is ready.
                    if (mainControl == null)
                    {
                        customFileName = "TechTrader";
                        mainControl = new ValleTix.Controller.MultiMainControl("Chart");
                        mainControl.m_parent = this;
                        mainControl.Name = customFileName;
                        mainControl.m_Name = mainControl.Name;
                        mainControl.TC_customFileName = m_Fileindex.ToString() + customFileName;
                        mainControl.TC_ContainerType = 2;
                        mainControl.TC_isNormalType = true;
                        // The app property replaces any day count set earlier by ChangePeriod:
                        // "DDefaultDay" (default 365) for non-minute types and "mDefaultDay"
                        // (default 5) for minute types. A value that is not a number throws, and
                        // the catch below logs it.
                        if (m_type != 4)
                        {
                            m_day_count_minK = Convert.ToInt32((Func.GetAppCommonProperty("DDefaultDay", "365")).ToString());
                        }
                        else
                        {
                            m_day_count_minK = Convert.ToInt32((Func.GetAppCommonProperty("mDefaultDay", "5")).ToString());
                        }

                        if (m_rowcnt > 0)
                            mainControl.TC_ValleTixRowCount = m_rowcnt;
                        // The load path is set before setMainControl so the row control has it
                        // when it binds.
                        valleTixControl.s_loadPath = s_loadPath;
                        valleTixControl.setMainControl(mainControl,0);
                        valleTixControl.iContainerType = mainControl.TC_ContainerType;

                        rtControl.setMainControl(mainControl);
                        mainControl.TC_AddRTcontrol(rtControl);
                        mainControl.TC_SetGlobalBinding(this.grid_command, Control.BackgroundProperty, GlobalSettingKey.ChartBackground);
                        scrollbar.setMainControl(mainControl);


                        Style ss_c = Func.GetResource("TimeLine.Canvas", null) as Style;                //下方時間
                        mainControl.AddTimeScale(main_grid, ss_c, 2);

                        // Each topic registered here is unregistered in TC_Close.
                        Func.RegisterMessage(this, mainControl.TC_ChangeSlider);        //改變KChart格數(中央Messager)
                        Func.RegisterMessage(this, mainControl.TC_StatusChange);        //KChart狀態(中央Messager)
                        Func.RegisterMessage(this, mainControl.TC_OrderMsg);            //接收下單
                        Func.RegisterMessage(this, "TopicForAddTechIndex");             //副圖Drop
                        Func.RegisterMessage(this, "TopicForKBarSetting");              //自選新增或自訂公式，主圖須回復此畫面
                                                                                        //---------------
                        setLineType(m_parent.m_lineType);                               //直條線、K、...etc
                        //30分綜合數據
                        mainControl.isTWF_MinK_Mode = isTWF_MinK_Mode;
                        // Settings file, formula and name are set before RestoreCustSetting. That
                        // call is keyed by both symbols and the formula.
                        mainControl.strUserSettingFile = strUserSettingFile;
                        mainControl.TC_setOprate(Formula, s_decimal);
                        mainControl.TC_SymbolName = m_symbolname;
                        mainControl.RestoreCustSetting(ValleTix.Controller.MultiMainControl.GetSymbolMapKey(m_symbol, m_symbol2, Formula));

                        //30分綜合數據按鈕
                        if (m_parent.GetType() == typeof(UserControl1))
                        {
                            // The mode button is hidden first. It is shown only for a TWF symbol
                            // with at least two trading sessions in minute mode, labelled by the
                            // current mode.
                            UserControl1 uct = m_parent;
                            uct.btnDataMode.Visibility = System.Windows.Visibility.Hidden;      //放在這,讓comb不要suside
                            if (uct.isTWFSymbol(m_symbol, m_symbol2) == false)
                            {

                                if (mainControl != null)
                                    mainControl.isTWF_MinK_Mode = false;
                            }
                            else
                            {
                                // A TradableTime such as "a;b" splits into 2 parts and qualifies.
                                if (TCoreAPI.Util.GetInstrumentInfo(m_symbol).TradableTime.Split(';').Length >= 2)
                                {
                                    if (mainControl.m_type == 4 || m_type == 4)
                                    {
                                        if (mainControl.isTWF_MinK_Mode == true)
                                            uct.btnDataMode.Content = Func.GetResource("TechTrader.k60", "早盤");
                                        else
                                            uct.btnDataMode.Content = Func.GetResource("TechTrader.k61", "全時段");
                                        uct.btnDataMode.Visibility = System.Windows.Visibility.Visible;
                                    }
                                }
                            }
                        }

                        //---------------------------------------------------------------------
                        //Load
                        if (!string.IsNullOrEmpty(m_symbol))
                        {
                            Func.SendMessage(this, Define.MessageType.Command, "Command:" + m_symbol, mainControl.TC_StatusChange);
                            Func.SystemLogger(Define.LogStatus.Info, this, "load-changePeriod:" + m_day_count_minK.ToString());
                            mainControl.TC_GetKData(m_symbol, mainControl.TC_start_date_k, mainControl.TC_defaultViews, m_type, 0, m_minute_interval, m_day_count_minK, m_symbol2);
                        }
                    }
                    else if (mainControl.TC_IsKDataReady == true)
                    {
                        reDrawValleTix();
                    }
                    //---------------------------------------------------------------------
                }
                catch (Exception e)
                {
                    Func.SystemLogger(Define.LogStatus.Exception, this, e.StackTrace);
                }

            }
        }

        /// <summary>
        /// Loaded can fire each time the control re-enters a visual tree, so this may run again and
        /// reach the redraw branch. At 11 or more rows, adding is disabled.
        /// </summary>
        private void TechControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetMainControl();
            //---------------------------------------------------------------------
            if (valleTixControl.TC_GetRowCount >= 11)
                btn_add.IsEnabled = false;

        }



        //搶下單專用
        public static DependencyObject FindParentUserControl1(DependencyObject child)
        {

            // Walks up the visual tree comparing the full type name, and returns null when it
            // reaches the root without a match.
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null)
                return null;
            if (parentObject.GetType().ToString() == "TechTrader.UserControl1")
                return parentObject;

            return FindParentUserControl1(parentObject);
        }
    }
}
