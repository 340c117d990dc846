/*
 * Holds the state and setup of a WPF chart control that draws K-bar technical views and exchanges
 * messages with quote and member services. CreatControl builds per-instance message names from the
 * hash code and reads defaults from application properties. It then attaches close and key
 * handlers and shapes the real-time table. After that it creates or reuses a settings table keyed
 * by the binding name, loads the technical index list from a file and starts a background info
 * thread. The view properties turn the stored index, shift, view count and offset into the first
 * bar to draw and the number of bars. memberAPI_OnCommandMsg can later drop the DDJS entries that
 * loading recorded, and TC_Clear and MainWindow_Closing handle teardown and saving.
 */
using I4Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using LinePath = System.Windows.Shapes.Path;
using ValleTix.Components;
using ValleTix.Components.Base;
using ValleTix.Container;

namespace ValleTix.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        #region Private
        /// <summary>
        /// Quote service handle; the Ctrl+Alt+D handler calls it on a worker thread, and TC_Clear
        /// starts ReleaseQuoteAPI on a new thread when it is set.
        /// </summary>
        public GarviRex.LormeLinAPIEx QuoteAPI;
        /// <summary>
        /// Bar series the control keeps; TC_Clear empties every one of them, and KDataList is the
        /// series the view-window properties count against.
        /// </summary>
        private System.Collections.Generic.List<KData> KDataList, XDataList, XDataList2, OriDataList, OriDataList2, todayDataList, todayDataList2;
        /// <summary>
        /// Single-row table of the latest quote fields; CreatControl adds its columns and blank
        /// row, and TC_RealTimeDB exposes it.
        /// </summary>
        private System.Data.DataTable todayData_db;

        private FormulaTool formulaTool;
        public int m_oprate = 0;
        public int m_NumVal1 = 0;
        public int m_NumVal2 = 0;
        public string Formula = "";
        private System.Collections.Generic.List<ValleTix.Components.Base.BaseControl> techList;
        private System.Collections.Generic.List<RealTimeInterface> RTList;
        private System.Collections.Generic.List<string> quoteSubTopicList;
        public System.Collections.Generic.List<int> timeScaleMonthList;
        public bool IsMoveView = false;
        public int ShowIdx = 0;
        public System.Windows.Media.TranslateTransform ttH;
        /// <summary>
        /// Blocking collections act as hand-off queues of integer events between threads;
        /// keyRLCollection is exposed through TC_KeyRL.
        /// </summary>
        public System.Collections.Concurrent.BlockingCollection<int> mouseMoveCollection;
        private System.Collections.Concurrent.BlockingCollection<int> keyRLCollection;
        private KData m_LastQuote1 = null;
        private KData m_LastQuote2 = null;
        public KData realData = null;
        bool drawRealTime;
        public Dictionary<int, string> mapLine;
        /// <summary>
        /// Key into the shared setting and offset lookups; CreatControl assigns it before
        /// CreatGlobolData runs, because that method reads and writes entries under this key.
        /// </summary>
        public string m_GlogbalBindingName = "";
        public string m_Name = "";

        private string m_symbol_temp = "", m_symbol2_temp = "";
        private string m_symbol = "";
        private string m_symbol2 = "";
        private string m_symbolMonth = "";

        private string m_startTime = "";
        private string m_endTime = "";
        private string m_startTimeExt = "";
        private string m_endTimeExt = "";
        private bool m_bNeedFirstExt = false;
        public DateTime m_dtLastFirst;

        private bool needSetScaleWidth;

        private int m_day_count_minK;
        private int m_defaultViews;
        private string m_start_date_k;
        private int m_viewDays = 0;
        private int m_shift = 0;
        public int m_type = 0;
        public int m_minute_interval = 0;
        private int m_index = 0;
        private int m_count = 0;
        private int m_minute = 0;
        private long m_volume = 0;
        private long m_volume2 = 0;

        public int TC_ContainerType = 0;
        public bool TC_isNormalType = false;
        public int max_price_index;
        public int min_price_index;
        public UserControl m_parent;
        private bool isSetSubscriptionLevel;
        public bool isQuoteApiConnected;
        public bool isOnSymbolLookupUpdate;
        public bool IsKDataReady;
        public bool IsExtendDataRecovering;
        public bool IsRecoverNoData;
        public bool TC_Greeks = false;
        public bool TC_MOUSEIN = false;

        private bool bEnableFirstTradePrice;
        private long lFirstTradePrice;
        private string s_decimal, sRealDecimal;
        private double m_tick = 0.01, m_contract = 10;
        private int m_DecimalCnt = 0;
        private int Numerator = 1;
        private string m_openclose;
        public List<int> m_iOpenTime;
        public List<int> m_iCloseTime;

        private string m_NewFormatOCT;
        public bool m_bNewFormatOCT = false;
        public int m_iNewFormatOCT = 0;
        public List<int> m_iOpenTimeSpe;
        public List<int> m_iCloseTimeSpe;
        private string m_SpecificOCT;
        private Dictionary<string, string[]> mapSpecificOCT;
        string m_sGmtDate;
        public List<int> m_iOpenTimeSpe2;
        public List<int> m_iCloseTimeSpe2;

        private long max_price = 0, min_price = 0, max_volume = 0, min_volume = 0;

        /// <summary>
        /// Message names are filled by CreatControl, most of them with this instance's hash code
        /// appended, and are read back through the TC_ properties.
        /// </summary>
        public string M_StartQueryKData;
        public string M_MoveByBar;
        public string M_TechDataReady;
        public string M_EndQueryKData;
        public string M_OrderBox_FindSymbol;
        public string M_ZoomIn;
        public string M_ChangeSlider;
        public string M_GroupName;
        public string M_ChangeViewRange;
        public string M_StatusChange;
        public string M_OrderMsg;
        public string M_DrawType;
        private int m_KbarOffset = 0;
        #endregion
        #region 畫線
        /// <summary>
        /// Static, so width and colour set through TC_DrawLineWidth or TC_DrawLineColor change the
        /// line style for every instance of this control.
        /// </summary>
        private static int drawLineWidth = 1;
        /// <summary>
        /// BrushConverter parses the ARGB hex string into a SolidColorBrush once, when the type is
        /// first initialised.
        /// </summary>
        private static System.Windows.Media.SolidColorBrush drawLineColor = new System.Windows.Media.BrushConverter().ConvertFrom("#FF0018B5") as System.Windows.Media.SolidColorBrush;
        private ValleTix.Components.Base.TechInterface drawLineComponent;

        ValleTix.Components.TimeScale timeLine;
        private List<System.Windows.Shapes.Path> lineList;
        private List<LinePath> mylineList;
        private List<ValleTix.Components.Base.BaseControl> drawList;
        /// <summary>
        /// Maps each drawn control to a list of integers, so the lines tied to one control can be
        /// found from the control.
        /// </summary>
        private Dictionary<ValleTix.Components.Base.BaseControl, List<int>> mapDrawLine;
        private List<LinePath> ordlineList;
        /// <summary>
        /// Per-index scale bounds and scale objects; TC_Clear empties only mapScaleList.
        /// </summary>
        public Dictionary<int, double> mapScaleMaxList;
        public Dictionary<int, double> mapScaleMinList;
        public Dictionary<int, BaseScale> mapScaleList;
        private Dictionary<int, ValleTixContainer> mapTechContainers;
        private Dictionary<int, BaseControl> mapMainKBar;
        private List<int> m_chgLimitList;
        public int m_mouseShift;
        public double m_scalseWidth;
        public bool m_isLeftScalse;
        public bool m_isTopScalse;
        private Mutex m_quoteData;
        private ConcurrentQueue<SymbolOrder> m_chgSymbolList, m_chgSymbolList2;
        private Stopwatch m_stopWatch, m_stopQuoteData;
        private bool isZoomIn, isCloseing;
        private int m_oldShift, m_oldViewDays, m_oldIndex;
        private bool isDrawChangeView = false;
        private bool IsOrderDataIng = false;
        private bool IsOrderData2Ing = false;
        private DispatcherTimer m_timerDrawTechs;
        private int m_nDrawTechsCount = 0;
        private int m_nDrawLastBar = 0;
        private bool m_bDrawTechsRefreshData = false, m_bDrawTechsReDrawLines = false;
        private bool m_bDockMode = false;
        private bool m_bDockModeVisible = false;
        public int m_nShowVolumeDivUnit = 1;
        bool IsNeedGreeksUpdate = false;
        private string m_sFrameworkShowMenu = "";
        private bool IsDefaultShowInfoItem = true;
        #endregion
        #region quotedll-remotedata
        /// <summary>
        /// Win32 INI profile functions: WritePrivateProfileString stores a key under a section of a
        /// file, and GetPrivateProfileString reads it into the buffer, returning def when the key
        /// is absent.
        /// </summary>
        [DllImport("kernel32")]
        public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        #endregion
        private GarviRex.DataParameters ProcessingDataParam;

        private DispatcherTimer m_timerOrderData;
        public ConcurrentQueue<SymbolOrder> m_OrderDataQueue;
        public bool isChangeSymbol;

        private List<System.Windows.Shapes.Path> remotepathlist;
        private System.Windows.Shapes.Path remotepath;
        private SolidColorBrush orbrush;
        private bool canremove;

        /// <summary>
        /// The getters below mostly expose private fields under TC_ names so other components can
        /// read chart state without reaching the fields directly.
        /// </summary>
        public BlockingCollection<int> TC_KeyRL { get { return keyRLCollection; } }
        public Window TC_OwnerWindow { get; set; }
        public UserControl TC_DragUserCtrl { get; set; }
        public DataTable TC_RealTimeDB { get { return this.todayData_db; } }
        /// <summary>
        /// The settings table for this control comes from GlobalSetting_db under the binding name,
        /// which CreatGlobolData fills.
        /// </summary>
        public DataTable TC_GlobalSetDB { get { return GlobalSetting_db[this.m_GlogbalBindingName]; } }
        public Dictionary<string, string> TC_MapCustSetting { get { return MapCustSetting; } }
        public static List<string> TC_indexList { get { return m_indexList; } }
        public Dictionary<string, string[]> TC_mapTechIndex { get { return m_mapTechIndex; } }
        public bool IsActiveDebug { get; set; }
        public bool isTWF_MinK_Mode { get; set; }
        public string strUserSettingFile { get; set; }
        public int TC_day_count_minK { get { return this.m_day_count_minK; } }
        public int TC_defaultViews { get { return this.m_defaultViews; } }
        public string TC_start_date_k { get { return this.m_start_date_k; } }
        public bool TC_IsKDataReady { get { return IsKDataReady; } }
        public bool TC_IsExtendDataRecovering { get { return IsExtendDataRecovering; } }
        public bool TC_IsRecoverNoData { get { return IsRecoverNoData; } }
        public double TC_GetTickValue { get { return m_tick; } }
        public double TC_GetContractValue { get { return m_contract; } }
        public long TC_RefPrice { get; set; }
        public long TC_PriceMax { get { return this.max_price; } }
        public long TC_PriceMin { get { return this.min_price; } }
        public long TC_VolumeMax { get { return this.max_volume; } }
        public long TC_VolumeMin { get { return this.min_volume; } }
        public long TC_PriceMax_All { get; set; }
        public long TC_PriceMin_All { get; set; }
        public long TC_VolumeMax_All { get; set; }
        public long TC_VolumeMin_All { get; set; }
        public int TC_TimeType { get { return this.m_type; } }
        public string TC_GroupName { get { return this.M_GroupName; } }
        public string TC_MoveByClose { get { return this.M_MoveByBar; } }
        public string TC_StartQueryKData { get { return this.M_StartQueryKData; } }
        public string TC_EndQueryKData { get { return this.M_EndQueryKData; } }
        public string TC_OrderBox_FindSymbol { get { return this.M_OrderBox_FindSymbol; } }
        public string TC_ZoomIn { get { return this.M_ZoomIn; } }
        public string TC_ChangeSlider { get { return this.M_ChangeSlider; } }
        public string TC_ChangeViewRange { get { return this.M_ChangeViewRange; } }
        public string TC_TechDataReady { get { return this.M_TechDataReady; } }
        public string TC_StatusChange { get { return this.M_StatusChange; } }
        public String TC_OrderMsg { get { return M_OrderMsg; } }
        public string TC_DrawType { get { return M_DrawType; } }
        public string TC_customFileName { get; set; }
        public string TC_defaultValletix { get; set; }
        public List<KData> TC_DataList_All { get { return this.KDataList; } }
        public List<KData> TC_DataListA_All { get { return this.XDataList; } }
        public List<KData> TC_DataListB_All { get { return this.XDataList2; } }
        public string TC_Symbol { get { return this.m_symbol; } }
        public string TC_SymbolMonth { get { return this.m_symbolMonth; } }
        public string TC_GreeksType { get; set; }
        public string TC_SymbolName { get; set; }
        /// <summary>
        /// Counts KDataList, which is the same list TC_DataList_All returns.
        /// </summary>
        public int TC_TotalBarCount { get { return TC_DataList_All.Count; } }//目前App存有的資料筆數
        /// <summary>
        /// First data index to draw, found from m_index plus the part of the K-bar offset not used
        /// up by the shift.
        /// </summary>
        public int TC_ViewBarIndex//繪圖開始點
        {
            get
            {
                // Offset minus shift, floored at 0. For example, offset 5 with shift 2 gives 3,
                // and offset 2 with shift 5 gives 0.
                int start_index = (this.TC_KbarOffset > this.m_shift) ? this.TC_KbarOffset - this.m_shift : 0;
                // When the data plus the offset cannot fill the view, drawing starts at 0. For
                // example, 40 bars, offset 0 and 100 views returns 0.
                if (TC_DataList_All.Count + TC_KbarOffset < m_viewDays)
                {
                    return 0;
                }
                if (TC_DataList_All.Count > 0)
                {
                    // A view count of 0, for instance after the View property failed to parse,
                    // also yields 0.
                    if (m_viewDays > 0)
                    {
                        int iBarIndex = (m_index + start_index);
                        // With more bars than the view, the index is m_index plus start_index,
                        // clamped to the last bar. For example, 300 bars, m_index 200 and
                        // start_index 0 gives 200, while m_index 310 gives 299.
                        if (TC_DataList_All.Count > m_viewDays)
                        {
                            if (iBarIndex >= TC_DataList_All.Count)
                                return TC_DataList_All.Count - 1;
                            else
                                return iBarIndex;
                        }
                        else
                        {
                            // With no more bars than the view, the shortfall is subtracted. For
                            // example, 80 bars, 100 views, offset 30, shift 0 and m_index 5 give 5
                            // + 30 - 20 = 15.
                            iBarIndex = iBarIndex - (m_viewDays - TC_DataList_All.Count);
                            if (iBarIndex >= TC_DataList_All.Count)
                                return TC_DataList_All.Count - 1;
                            else
                                return iBarIndex;
                        }
                    }
                    else
                        return 0;
                }
                else
                    return 0;
            }
        }
        /// <summary>
        /// Number of bars to draw from TC_ViewBarIndex, derived from TC_GetViewCount and trimmed by
        /// the same offset-minus-shift amount.
        /// </summary>
        public int TC_ViewBarCount//繪圖長度
        {
            get
            {
                int start_index = (this.TC_KbarOffset > this.m_shift) ? this.TC_KbarOffset - this.m_shift : 0;
                int iBarCount = TC_GetViewCount();
                if (iBarCount > 0)
                {
                    // When data exceeds the view, the offset part is taken off the count but at
                    // least one bar stays. For example, a count of 100 with start_index 5 gives
                    // 95, and a count of 3 with start_index 5 gives 1.
                    if (TC_DataList_All.Count > m_viewDays)
                    {
                        if (iBarCount <= start_index)
                            return 1;
                        else
                            return iBarCount - start_index;
                    }
                    else
                    {
                        // When data does not exceed the view, the count is capped so count plus
                        // offset fits the view. For example, 100 views, start_index 10 and a count
                        // of 95 gives 90.
                        if (iBarCount + start_index >= m_viewDays)
                            return (this.m_viewDays - start_index);
                        else
                            return iBarCount;
                    }
                }
                else
                    return 0;
            }
        }
        public bool ShowRealTimeData { get { return drawRealTime; } }
        public int TC_MinuteType { get { return this.m_minute_interval; } }
        public int TC_ShiftValue { get { return this.m_shift; } } //(外部可視為 ReloadValletix) 決定左右移動的距離 一但設為非 0 的值 則 m_index 則會依設定的 m_shfit 計算 m_index 後的結果決定繪圖起迄
        public int TC_ViewsCount
        {
            get { return this.m_viewDays; }
            set { this.m_viewDays = value; }
        }//(外部可視為 ReloadValletix) 決定看技術線的數量 範例 database Index 287 看 100 技術線 則為 188 開始疊加100 根k線數值，若 shfit 不為0 則 188-shift值後開始計算
        public double TC_ViewCanvasWidth { get; set; }
        public double TC_BarWidth { get; set; }
        public double TC_BarGap { get; set; }
        public int TC_ValleTixRowCount { get; set; }
        /// <summary>
        /// Read and written through GlobalKbarOffset under the binding name, so the value is kept
        /// outside this instance rather than in a field.
        /// </summary>
        public int TC_KbarOffset
        {
            get
            {
                return GlobalKbarOffset[this.m_GlogbalBindingName];
            }
            set
            {
                GlobalKbarOffset[this.m_GlogbalBindingName] = value;
            }
        }
        /// <summary>
        /// Stored in row 0, column MouseType, of the settings table; CreatGlobolData creates that
        /// column with 0.
        /// </summary>
        public int TC_DrawLineType
        {
            get { return (int)TC_GlobalSetDB.Rows[0]["MouseType"]; }
            set { TC_GlobalSetDB.Rows[0]["MouseType"] = value; }
        }
        public int TC_DrawLineWidth { get { return drawLineWidth; } set { drawLineWidth = value; } }
        public System.Windows.Media.SolidColorBrush TC_DrawLineColor { get { return drawLineColor; } set { drawLineColor = value; } }
        public ValleTix.Components.Base.TechInterface TC_DrawLineComponent { get { return drawLineComponent; } set { drawLineComponent = value; } }
        public ValleTix.Components.Base.BaseControl TC_DrawLineControl { get; set; }
        public double TC_ShiftHeader { get; set; }
        public double TC_ShiftBottom { get; set; }
        public int TC_changeViews { get { return m_chgLimitList.Count; } }
        public string TC_HashCode { get; set; }
        public string TC_changeRangeMsgID { get { return this.M_ChangeViewRange; } }
        /// <summary>
        /// Hands back a new empty list when there is no time scale, so callers can iterate without
        /// a null check.
        /// </summary>
        public System.Collections.Generic.List<double> TC_GetXPosList
        {
            get
            {
                if (null == timeLine)
                    return new System.Collections.Generic.List<double>();

                return timeLine.posList;
            }
        }
        public int TC_MouseIndex { get { return this.m_mouseShift; } }
        public double TC_ScalseWidth { get { return this.m_scalseWidth; } }
        public bool TC_isLeftScalse { get { return this.m_isLeftScalse; } }
        public bool TC_isZoomIn { get { return this.isZoomIn; } }
        #region localfunctions
        /// <summary>
        /// Prefixes every log line with this instance's hash code so output from several charts can
        /// be told apart.
        /// </summary>
        private void SystemLogger(Define.LogStatus status, object owner, params string[] args)
        {
            I4Framework.Func.SystemLogger(status, owner, "[" + this.TC_HashCode + "] " + string.Concat(args));
        }
        /// <summary>
        /// Host address and system name come from global permanent data with defaults, and a SIM
        /// session appends "_SIM" to the name. Both are read and traced before the null check, and
        /// the method returns 0 without a connection when no API object is given.
        /// </summary>
        private int Connect(TCMemberLoginAPILib.MemberLoginAPI MemberAPI)
        {
            string strHostAddress = I4Framework.Func.GetAppGlobalPermanentData("TCHostAddress", ".", false).ToString();
            string strSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "JALRELOR", false).ToString();

            if (I4Framework.Func.GetAppGlobalPermanentData("SessionType", "", false).ToString() == "SIM")
                strSystemName += "_SIM";
            Trace.WriteLine("TCHostAddress = " + strHostAddress);
            Trace.WriteLine("TCSystemName = " + strSystemName);

            if (null == MemberAPI) return 0;
            int ret = MemberAPI.Connect(strHostAddress, strSystemName);
            Trace.WriteLine("MemberAPI connect return = " + ret.ToString());
            return ret;
        }
        /// <summary>
        /// Two-stage permission read. An empty message of type 4 asks the member API for the
        /// TechApp_DDJS data with code 2. A later message named TechApp_DDJS pulls its entries one
        /// by one with code 3. Any exception is logged, not thrown.
        /// </summary>
        private void memberAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            Func.SystemLogger(Define.LogStatus.APIINFO, this, "[memberAPI_OnCommandMsg] MsgType=" + MsgType + " MsgCode=" + MsgCode + " MsgString=" + MsgString);
            try
            {
                if (MsgString == "")
                {
                    if (MsgType == 4)
                    {
                        // The ref argument carries nothing useful for the request call; only the
                        // action code and topic name differ from the read calls below.
                        object r = "";
                        memberAPI.DoSomething(2, 0, "TechApp_DDJS", ref r);
                        Trace.WriteLine("memberAPI query TechApp_DDJS " + DateTime.Now.ToString("HH:mm:ss.fff"));
                    }
                }
                else if (MsgString == "TechApp_DDJS")
                {
                    int cnt = 0;
                    object result = cnt;
                    string strResult = "";
                    Trace.WriteLine("memberAPI get TechApp_DDJS " + DateTime.Now.ToString("HH:mm:ss.fff"));
                    do
                    {
                        // Before each read the counter is put into result, so the call receives
                        // the running entry number 0, 1, 2 and so on through the ref argument.
                        result = cnt;
                        memberAPI.DoSomething(3, 0, "TechApp_DDJS", ref result);
                        // Reading stops on a null result, an empty string or "False". The loop
                        // condition repeats the string check.
                        if (result == null) break;
                        strResult = result.ToString();
                        if (strResult == "" || strResult == "False") break;
                        Trace.WriteLine("TechApp_DDJS " + strResult);
                        // Entries have the form key=value; only EnableTechAppDDJS is acted on, and
                        // other keys are just traced.
                        var tmp = strResult.Split('=');
                        if (tmp.Length > 1 && tmp[0] == "EnableTechAppDDJS")
                        {
                            EnableTechAppDDJS = tmp[1];
                            // Any value other than "1" removes every DDJS line and technical key
                            // that GetTechIndexList recorded, hiding those indicators from the
                            // shared index lists.
                            if (EnableTechAppDDJS != "1")
                            {
                                foreach (var str in listDDJSIndex)
                                {
                                    m_indexList.Remove(str);
                                }
                                foreach (var str in listDDJSTechIndex)
                                {
                                    m_mapTechIndex.Remove(str);
                                }
                            }
                        }
                        cnt++;
                    } while (strResult != "" && strResult != "False");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Answers only the exact pair TechApp_DDJS and EnableTechAppDDJS with the stored value.
        /// Every other permission or key gets an empty string.
        /// </summary>
        public static string GetPermission(string permission, string key)
        {
            if (permission == "TechApp_DDJS" && key == "EnableTechAppDDJS")
            {
                return EnableTechAppDDJS;
            }
            return "";
        }
        #endregion localfunctions
        /// <summary>
        /// Initialises one instance: header and footer shifts, message names, view defaults, window
        /// handlers, the real-time table and the shared data. It ends by starting the technical
        /// info thread.
        /// </summary>
        private void CreatControl(string GlogbalBindingName)
        {
            IsActiveDebug = false;
            TC_ShiftHeader = 20;
            TC_ShiftBottom = 16;
            TC_HashCode = this.GetHashCode().ToString();
            // Appending the hash code keys most message names to this instance.
            // OrderBox_FindSymbol is left without it, so that name is the same for every instance.
            M_StartQueryKData = "StartQueryKData" + TC_HashCode;
            M_EndQueryKData = "EndQueryKData" + TC_HashCode;
            M_OrderBox_FindSymbol = "OrderBox_FindSymbol";
            M_ZoomIn = "ZoomIn" + TC_HashCode;
            M_ChangeSlider = "ChangeSlider" + TC_HashCode;
            M_GroupName = "Group1" + TC_HashCode;
            M_ChangeViewRange = "ChangeViewRange" + TC_HashCode;
            M_MoveByBar = "MoveByBar" + TC_HashCode;
            M_TechDataReady = "TechDataReady" + TC_HashCode;
            M_StatusChange = "StatusChange" + TC_HashCode;
            M_OrderMsg = "OrderMsg" + TC_HashCode;
            M_DrawType = "DrawType" + TC_HashCode;

            // The layout string comes from the app property first and falls back to the common
            // property only when the first is empty.
            if (string.IsNullOrEmpty(TC_defaultValletix))
            {
                TC_defaultValletix = I4Framework.Func.GetAppProperty("DefaultValleTix", "").ToString();
                if (string.IsNullOrEmpty(TC_defaultValletix))
                    TC_defaultValletix = I4Framework.Func.GetAppCommonProperty("DefaultValleTix", "").ToString();
            }
            if (TC_defaultValletix == "")
            {
                // With no configured layout, one row holding a KBar component is used.
                TC_defaultValletix = "0:ValleTix.Components.KBar:White,Red,Green";
                TC_ValleTixRowCount = 1;
            }
            else
            {
                string valletix = TC_defaultValletix;
                // Rows are separated by semicolons, so "a;b;c" gives 3 rows.
                TC_ValleTixRowCount = valletix.Count(c => c == ';') + 1;
            }
            if (TC_ValleTixRowCount <= 0)
                TC_ValleTixRowCount = 1;

            string strViews = I4Framework.Func.GetAppProperty("View", "100").ToString();
            // TryParse leaves m_defaultViews at 0 on a bad value, and the view properties then
            // return 0 bars.
            int.TryParse(strViews, out m_defaultViews);
            m_viewDays = m_defaultViews;
            m_start_date_k = I4Framework.Func.GetAppPermanentData("StartDate_K", "20010101").ToString();
            m_day_count_minK = 5;
            TC_GreeksType = I4Framework.Func.GetAppGlobalPermanentData("GreeksType", "", false).ToString();
            if (TC_GreeksType == "")
                TC_GreeksType = I4Framework.Func.GetAppCommonProperty("GreeksType", "REAL").ToString();
            I4Framework.Func.GetAppCommonProperty("SaveTechData", "1").ToString();

            if (null == myPopup)
                myPopup = new ValleTix.Container.myPopup();

            // Handlers go on the owner window when one is set, else on the application main
            // window. TC_Clear detaches Closing from the same choice.
            if (null == TC_OwnerWindow)
            {
                I4Framework.Prop.MainWindow.Closing += new CancelEventHandler(MainWindow_Closing);
                I4Framework.Prop.MainWindow.KeyDown += new KeyEventHandler(MainWindow_KeyDown);
            }
            else
            {
                TC_OwnerWindow.Closing += new CancelEventHandler(MainWindow_Closing);
                TC_OwnerWindow.KeyDown += new KeyEventHandler(MainWindow_KeyDown);
            }

            // Columns hold prices and volumes as long and dates and times as strings. The single
            // row added below starts with RowTitle empty and the other cells unset.
            todayData_db.Columns.Add("RowTitle", typeof(string));
            todayData_db.Columns.Add("OPEN", typeof(long));
            todayData_db.Columns.Add("HIGH", typeof(long));
            todayData_db.Columns.Add("LOW", typeof(long));
            todayData_db.Columns.Add("CLOSE", typeof(long));
            todayData_db.Columns.Add("UPDOWN", typeof(long));
            todayData_db.Columns.Add("UPDOWNPERCENT", typeof(string));
            todayData_db.Columns.Add("ASK", typeof(long));
            todayData_db.Columns.Add("BID", typeof(long));
            todayData_db.Columns.Add("VOLUME", typeof(long));
            todayData_db.Columns.Add("QTY", typeof(long));
            todayData_db.Columns.Add("DATE", typeof(string));
            todayData_db.Columns.Add("DATE2", typeof(string));
            todayData_db.Columns.Add("TIME", typeof(string));
            todayData_db.Columns.Add("SYMBOL", typeof(string));
            // The default view is made read-only and unsorted so bound views cannot add, edit or
            // delete rows.
            todayData_db.DefaultView.AllowDelete = false;
            todayData_db.DefaultView.AllowEdit = false;
            todayData_db.DefaultView.AllowNew = false;
            todayData_db.DefaultView.ApplyDefaultSort = false;
            todayData_db.Rows.Add(new object[] { "" });

            m_GlogbalBindingName = GlogbalBindingName;
            CreatGlobolData();
            GetTechIndexList();
            // A background thread does not keep the process alive when the windows close.
            Thread techInfoThread = new Thread(new ThreadStart(getTechInfo));
            techInfoThread.IsBackground = true;
            techInfoThread.Start();
        }
        /// <summary>
        /// Sets the K-bar offset for this binding name on every call. It then builds the settings
        /// table only if none exists yet under that name, so controls sharing the name reuse the
        /// first table.
        /// </summary>
        private void CreatGlobolData()
        {
            string strKbarOffset = I4Framework.Func.GetAppCommonProperty("KbarOffset", "0").ToString();
            // int.Parse throws on a non-numeric KbarOffset property, and this line sits outside
            // the try block below.
            m_KbarOffset = int.Parse(strKbarOffset);
            TC_KbarOffset = m_KbarOffset;
            if (GlobalSetting_db.ContainsKey(m_GlogbalBindingName))
                return;

            DataTable settingDb = new DataTable("SETTING");
            settingDb.Columns.Add("RowTitle", typeof(string));
            settingDb.DefaultView.AllowDelete = false;
            settingDb.DefaultView.AllowEdit = false;
            settingDb.DefaultView.AllowNew = false;
            settingDb.DefaultView.ApplyDefaultSort = false;
            settingDb.Rows.Add(new object[] { "" });
            try
            {
                // Each setting key is read as a "type:value" common property, and values that do
                // not split into exactly two parts are skipped. Type 1 becomes an int column, type
                // 3 a bool that is true only for "1", and type 4 a Brush parsed by BrushConverter.
                // Other type codes add nothing.
                foreach (GlobalSettingKey key in Enum.GetValues(typeof(GlobalSettingKey)))
                {
                    string keyName = key.ToString();
                    if (settingDb.Columns.Contains(keyName))
                        continue;
                    string strSetting = I4Framework.Func.GetAppCommonProperty(keyName, "").ToString();
                    string[] values = strSetting.Split(':');
                    if (values.Length != 2)
                        continue;
                    switch (int.Parse(values[0]))
                    {
                        case 1:
                            int intValue = int.Parse(values[1]);
                            settingDb.Columns.Add(keyName, typeof(int));
                            settingDb.Rows[0][keyName] = intValue;
                            break;
                        case 3:
                            bool boolValue = values[1] == "1";
                            settingDb.Columns.Add(keyName, typeof(bool));
                            settingDb.Rows[0][keyName] = boolValue;
                            break;
                        case 4:
                            Brush brushValue = new BrushConverter().ConvertFromString(values[1]) as Brush;
                            settingDb.Columns.Add(keyName, typeof(Brush));
                            settingDb.Rows[0][keyName] = brushValue;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                SystemLogger(Define.LogStatus.SYSTEM, this, ex.StackTrace);
            }
            settingDb.Columns.Add("Order_Canvas", typeof(bool));
            settingDb.Rows[0]["Order_Canvas"] = true;
            settingDb.Columns.Add("MouseType", typeof(int));
            settingDb.Rows[0]["MouseType"] = 0;
            GlobalSetting_db.Add(m_GlogbalBindingName, settingDb);
        }
        /// <summary>
        /// Loads ValleTixList.txt from the configuration path once. It returns at once while
        /// m_indexList already has entries or when the file is missing.
        /// </summary>
        private void GetTechIndexList()
        {
            if (m_indexList.Count > 0)
                return;

            string strListFile = I4Framework.Prop.AppConfituresPath + "ValleTixList.txt";
            if (!File.Exists(strListFile))
                return;

            using (StreamReader reader = new StreamReader(strListFile))
            {
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    // Lines with fewer than four colon-separated fields are ignored. The key joins
                    // fields 0 and 3, so "a:b:c:d" maps to "a:d", and a repeated key overwrites
                    // the earlier fields.
                    string[] items = line.Split(':');
                    if (items.Length < 4)
                        continue;
                    m_indexList.Add(line);
                    string techKey = items[0] + ":" + items[3];
                    m_mapTechIndex[techKey] = items;
                    // DDJS lines and keys are remembered without duplicates so
                    // memberAPI_OnCommandMsg can remove them when the permission is not "1".
                    if (line.Contains("ValleTix.Components.DDJS"))
                    {
                        if (!listDDJSIndex.Contains(line))
                            listDDJSIndex.Add(line);
                        if (!listDDJSTechIndex.Contains(techKey))
                            listDDJSTechIndex.Add(techKey);
                    }
                }
            }
        }
        /// <summary>
        /// Ctrl+Alt+D toggles the debug flag. The mask test requires both modifiers but also
        /// accepts the press when Shift is held as well.
        /// </summary>
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            ModifierKeys debugKeys = ModifierKeys.Alt | ModifierKeys.Control;
            if (e.Key != Key.D || (Keyboard.Modifiers & debugKeys) != debugKeys)
                return;

            IsActiveDebug = !IsActiveDebug;
            SystemLogger(Define.LogStatus.APIINFO, this, m_Name + ":QuoteAPI Active Debug Log:" + IsActiveDebug.ToString());
            // The flag flips even without a quote API. The API call, action code 31, runs only
            // when the API exists and closing has not begun, on its own thread so the key handler
            // returns at once.
            if (QuoteAPI != null && !isCloseing)
            {
                Thread debugThread = new Thread(() =>
                {
                    try
                    {
                        object r = "";
                        QuoteAPI.DoSomething(31, 0, "", ref r);
                    }
                    catch (Exception ex)
                    {
                        SystemLogger(Define.LogStatus.SYSTEM, this, ex.StackTrace);
                    }
                });
                debugThread.Priority = ThreadPriority.AboveNormal;
                debugThread.Start();
            }
            else
            {
                SystemLogger(Define.LogStatus.APIINFO, this, m_Name + ":QuoteAPI is null");
            }
        }
        /// <summary>
        /// Teardown order: stop the draw timer, release the quote API on a new thread, detach
        /// Closing, close and drop the tech controls and time scale, close the real-time views,
        /// then empty the data lists. Any exception is logged.
        /// </summary>
        public void TC_Clear()
        {
            try
            {
                SystemLogger(Define.LogStatus.APIINFO, this, "TC_Clear");
                m_timerDrawTechs.Stop();
                if (QuoteAPI != null)
                    new Thread(new ThreadStart(ReleaseQuoteAPI)).Start();

                if (null == TC_OwnerWindow)
                {
                    // Removing a newly built delegate works because delegates compare equal by
                    // target and method, so it matches the handler added in CreatControl.
                    I4Framework.Prop.MainWindow.Closing -= new CancelEventHandler(MainWindow_Closing);
                }
                else
                {
                    TC_OwnerWindow.Closing -= new CancelEventHandler(MainWindow_Closing);
                    TC_OwnerWindow = null;
                }

                foreach (BaseControl tech in techList)
                    tech.TC_Close();
                techList.Clear();
                // techList is set to null, not just cleared, after every tech control has been
                // closed.
                techList = null;
                mapTechContainers.Clear();
                mapMainKBar.Clear();
                if (null != timeLine)
                {
                    timeLine.TC_ClearView();
                    timeLine.TC_Close();
                    timeLine = null;
                }
                foreach (RealTimeInterface rt in RTList)
                    rt.TC_Close();

                KDataList.Clear();
                XDataList.Clear();
                XDataList2.Clear();
                OriDataList.Clear();
                OriDataList2.Clear();
                mapScaleList.Clear();
                todayDataList.Clear();
                todayDataList2.Clear();
                quoteSubTopicList.Clear();
            }
            catch (Exception ex)
            {
                SystemLogger(Define.LogStatus.SYSTEM, this, ex.StackTrace);
            }
        }
        /// <summary>
        /// Saves settings when the window closes unless another handler already cancelled the
        /// close. isCloseing is set first so the debug key stops calling the quote API.
        /// </summary>
        public void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (e != null && e.Cancel)
                return;

            isCloseing = true;
            SystemLogger(Define.LogStatus.APIINFO, this, "MainWindow_Closing:" + m_symbol);
            // Saving needs a loaded symbol and is skipped for container type 2 unless
            // TC_isNormalType is set. It writes row count, view count, type, minute interval and
            // symbol, then custom settings and drawn lines.
            if (!string.IsNullOrEmpty(m_symbol))
            {
                if (TC_ContainerType != 2 || TC_isNormalType)
                {
                    I4Framework.Func.SetAppProperty("ValleTixRowCount", TC_ValleTixRowCount.ToString(), false, null);
                    I4Framework.Func.SetAppProperty("View", TC_ViewsCount.ToString(), false, null);
                    I4Framework.Func.SetAppProperty("DefalutType", m_type.ToString(), false, null);
                    I4Framework.Func.SetAppProperty("DefalutMinuteK", m_minute_interval.ToString(), false, null);
                    I4Framework.Func.SetAppProperty("DefaultSymbol", m_symbol, false, null);
                    SaveCustSetting();
                    TC_SaveDrawLine();
                }
            }
            SystemLogger(Define.LogStatus.APIINFO, this, "MainWindow_Closing_End");
        }
    }
}
