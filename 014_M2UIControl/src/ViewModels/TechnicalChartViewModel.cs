/*
 * Maintains one chart pane of SciChart lines and columns, holding two kinds of data per series:
 * raw per-second and per-minute values in m_mapSourceData, and a displayed XyDataSeries that is
 * rebuilt from those raw values. Each displayed series begins with a template of NaN placeholder
 * slots dated before 1980 (MapBlankData, built by CreateBlankSpace from the trading sessions).
 * Real points, whose years are 2000 or later, take over the tail of that template so the series in
 * a pane keep comparable lengths. History enters through AddHistoryData and AddRange. Real-time
 * ticks enter through DrawPoint, which queues them until the first history for the shown interval
 * arrives and then draws them through DrawPointHelper, ReplenishTime and Draw. Interval changes,
 * chart-mode setters and UpdateLine rebuild series from the raw store, applying percentage or
 * change transforms against a per-series datum; m_objLockSourceData, m_objLockRealData and each
 * series' SyncRoot guard the shared maps.
 */
using CommonServiceLocator;
using M2UIControl.Enums;
using M2UIControl.Models;
using M2UIControl.Providers;
using M2UIControl.Utilities;
using M2UIControl.Views;
using Puzzle.Predefine.Command;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.TradeChart;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;

namespace M2UIControl.ViewModels
{
    /// <summary>
    /// Implements IChildPane. Every bindable property reads and writes the TechnicalChart model in
    /// m_objModel and raises PropertyChanged only when the value really changes.
    /// </summary>
    public class TechnicalChartViewModel : ViewModelBase, IChildPane
    {
        #region Variables
        /// <summary>
        /// Backing store for every bindable property below. The constructor also stores the owning
        /// TimelineChartView here, and MainViewModel returns it for the many calls back into the
        /// parent chart.
        /// </summary>
        private readonly TechnicalChart m_objModel = new TechnicalChart();
        private readonly LogManager m_objLog = new LogManager("TechnicalChartViewModel");
        /// <summary>
        /// Time of day at which the last trading session closes. It is assigned only in
        /// UpdateTradingTimeInfo and read by CheckIsCloseTime, which stops gap filling from
        /// starting at a tick that landed exactly on the close.
        /// </summary>
        private Time m_daCloseTime;
        /// <summary>
        /// CreateLine sets an entry to false for each interval. AddRange flips it to true on the
        /// first history, and SetLineCanDrawData flips it without history. DrawPoint and
        /// IsReceiveFirstData read the entry for the current interval only.
        /// </summary>
        private ConcurrentDictionary<string, bool> m_mapIsReceivedData = new ConcurrentDictionary<string, bool>();//ex: 2330-minute=true
        /// <summary>
        /// Buffers real-time ticks that arrive before a line's first history for the shown
        /// interval. It is guarded by m_objLockRealData and drained in arrival order by AddRange.
        /// </summary>
        private Dictionary<string, Queue<HoldRealData>> m_mapRealDataQueue = new Dictionary<string, Queue<HoldRealData>>();//ex: 2330=Queue<value:2,time: 12:30:05>
        /// <summary>
        /// Axis modes saved by CacheYAxisMode and written back by RestoreYAxisMode.
        /// </summary>
        private ChartMode m_primaryChartModeBak;
        private ChartMode m_secondaryChartModeBak;
        /// <summary>
        /// Guards m_mapRealDataQueue, shared between DrawPoint, which enqueues, and AddRange, which
        /// drains.
        /// </summary>
        private object m_objLockRealData = new object();
        /// <summary>
        /// The shown interval type, set to the enum's first member until SetDisplayInterval changes
        /// it. Together with m_iInterval it selects which source store and which MapBlankData
        /// template a series is rebuilt from.
        /// </summary>
        private IntervalType m_enumIntervalType = 0;
        /// <summary>
        /// Bucket width within the interval type; for example, 5 with Second groups ticks into
        /// 5-second slots. AdjustPeriodTime treats 0 as 1.
        /// </summary>
        private int m_iInterval = 1;
        private readonly int m_iYAxisDecimalPoint;
        /// <summary>
        /// Number of template days built for the second and minute views. The constructor replaces
        /// these initial values with its arguments.
        /// </summary>
        private readonly int m_iMaxDaysForSecond = 5;
        private readonly int m_iMaxDaysForMinute = 30;
        /// <summary>
        /// True while the cursor is over the chart. UpdateLineStatusValue then leaves the legend
        /// showing the cursor readout instead of live values.
        /// </summary>
        private bool m_bIsMouseHover = false;
        /// <summary>
        /// Set while the templates are built, when a session opens later than the tracked time of
        /// the session after it, which means the sessions cross midnight. CreateTodayTradingTimes
        /// then moves session times around hour 18 onto the right day.
        /// </summary>
        private bool m_bIsNightTrading;
        private List<TradingTimeInfo> m_arrTradingTimeInfo;
        /// <summary>
        /// Every trading minute of the day of the newest point. CreateTodayTradingTimes builds it,
        /// and it is rebuilt once a point falls past its last entry; fixed-days mode uses it to pad
        /// series to the end of the day.
        /// </summary>
        private List<DateTime> m_arrTodayTradingTimes;/*當天交易時間資料*/
        #region Dictionary
        /// <summary>
        /// The series that is actually rendered, one per name. Each holds template slots (years
        /// before 2000) followed by real points, and every write to it happens under its SyncRoot.
        /// </summary>
        private readonly ConcurrentDictionary<string, XyDataSeries<DateTime, double>> m_mapDataSeriesByName = new ConcurrentDictionary<string, XyDataSeries<DateTime, double>>();
        /// <summary>
        /// The last real-time point drawn per name, so DrawPointHelper knows where gap filling
        /// should start.
        /// </summary>
        private readonly ConcurrentDictionary<string, PointData> m_mapReplenishInfoByName = new ConcurrentDictionary<string, PointData>(); //ex: 2330=PointData 17:30:05 23
        /// <summary>
        /// Times appended as NaN padding by FillSeriesTodayTradingTimes in fixed-days mode. Draw
        /// trims entries as real points reach them, and while an entry exists
        /// FillSeriesTodayTradingTimes leaves that line alone.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<DateTime>> m_mapFilledTardingTimesByName = new ConcurrentDictionary<string, List<DateTime>>();
        /// <summary>
        /// Time of the newest real point per name. It is needed in fixed-days mode, where padding
        /// slots follow the real data and XMax no longer marks the last value.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTime> m_mapLatestValidTimeByName = new ConcurrentDictionary<string, DateTime>();
        /// <summary>
        /// Y-axis marker per name; markers are created only for lines, not for columns.
        /// </summary>
        private readonly Dictionary<string, AxisMarkerAnnotationViewModel> m_mapAnnotationsByName = new Dictionary<string, AxisMarkerAnnotationViewModel>();
        private readonly Dictionary<string, ChartLineControlViewModel> m_mapLineStatusByName = new Dictionary<string, ChartLineControlViewModel>();
        private readonly Dictionary<string, IRenderableSeriesViewModel> m_mapRenderableSeriesByName = new Dictionary<string, IRenderableSeriesViewModel>();
        /// <summary>
        /// Base value per line for Percentage and Changed modes. UpdateLine sets it from the first
        /// source point of the visible range, and it is cleared when an axis returns to
        /// ChartMode.None.
        /// </summary>
        private readonly Dictionary<string, double> m_mapDatumValueByName = new Dictionary<string, double>();
        /// <summary>
        /// Names of the series on each y axis. UpdateYAxisVisible shows an axis only while its set
        /// is non-empty, and the axis-mode setters use the set to rebuild only that axis's series.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> m_mapRenderableNameSetByAxisId = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// Chart mode per axis id. It is looked up through each series' YAxisId to decide how
        /// CalculateMode transforms values.
        /// </summary>
        private readonly Dictionary<string, ChartMode> m_mapChartModeByAxisId = new Dictionary<string, ChartMode>();
        /// <summary>
        /// History request state per line and interval. None allows a request, Querying waits for
        /// AddHistoryData, and Complete stops further requests.
        /// </summary>
        private readonly Dictionary<string, DataStatus> m_mapDataStatus = new Dictionary<string, DataStatus>();

        /// <summary>
        /// Raw values keyed by name and interval (for example name-Second), sorted by time. This is
        /// the store from which RestoreSourceData and UpdateLine rebuild the displayed series; it
        /// is guarded by m_objLockSourceData.
        /// </summary>
        private readonly Dictionary<string, SortedDictionary<DateTime, double>> m_mapSourceData = new Dictionary<string, SortedDictionary<DateTime, double>>();

        // {interval_type="1-second", {09:00:05, NAN}},  determine the trading interval
        public Dictionary<string, SortedDictionary<DateTime, double>> MapBlankData = new Dictionary<string, SortedDictionary<DateTime, double>>();
        #endregion Dictionary
        /// <summary>
        /// Guards m_mapSourceData and the status writes made during line creation and rebuilds.
        /// RestoreSourceData and UpdateLine take it before a series SyncRoot.
        /// </summary>
        private readonly object m_objLockSourceData = new object();

        #endregion Variables
        #region Events
        /// <summary>
        /// Raised by ProcessInsufficientData with the pane title, the line name and the current
        /// interval when the slot it checks is NaN and has no source data. The line's status then
        /// stays Querying until AddHistoryData arrives.
        /// </summary>
        public event Action<string, string, IntervalType> NeedMoreData;
        /// <summary>
        /// This event and the two request events below are forwarded from each line's
        /// ChartLineControlViewModel with the pane Title added in front. CreateLine attaches the
        /// handlers and DeleteLine removes them.
        /// </summary>
        public event Action<string, string, bool> LineVisibleChanged;
        public event Action<string, string> RequestDeleteLine;
        public event Action<string, string> RequestEditLine;
        public event Action<string, string> RequestLineSetting;
        #endregion

        #region constructors
        /// <summary>
        /// The trading sessions and the maximum-day counts must be stored before CreateBlankSpace
        /// runs, because the template builders read them. Both axes start in ChartMode.None with
        /// auto range set to Always.
        /// </summary>
        public TechnicalChartViewModel(string strTitle, string strUniKey, int iYAxisDecimalPoint, TimelineChartView objMainViewModel,
            int iMaxDaysForMinute, int iMaxDaysForSecond, List<TradingTimeInfo> arrTradingTimeInfo, bool bNeedToCreateBlankData)
        {
            Title = strTitle;//商品名稱

            SyncedSciChartKey = strUniKey;

            IsLoading = false;

            IsVisible = true;

            IsShowXAxis = true;

            ChartSeries = new ObservableCollection<IRenderableSeriesViewModel>();
            
            Annotations = new ObservableCollection<AxisMarkerAnnotationViewModel>();

            LineStatusItem = new ObservableCollection<ChartLineControlViewModel>();

            m_objModel.MainViewModel = objMainViewModel;

            PrimaryYAxisLabelProvider = new YAxisLabelProvider(iYAxisDecimalPoint);

            SecondaryYAxisLabelProvider = new YAxisLabelProvider(iYAxisDecimalPoint);

            SeriesData = new ChartDataObject();

            m_iYAxisDecimalPoint = iYAxisDecimalPoint;

            m_iMaxDaysForMinute = iMaxDaysForMinute;

            m_iMaxDaysForSecond = iMaxDaysForSecond;

            m_arrTradingTimeInfo = arrTradingTimeInfo;

            OverviewHeight = 20;

            // Both axis name sets must exist before CreateLine or CreateColumn runs, because those
            // methods index them directly.
            m_mapRenderableNameSetByAxisId.Add(IdProvider.PRIMARY_AXIS_ID, new HashSet<string>());

            m_mapRenderableNameSetByAxisId.Add(IdProvider.SECONDARY_AXIS_ID, new HashSet<string>());

            PrimaryAutoRange = AutoRange.Always;

            SecondaryAutoRange = AutoRange.Always;

            m_mapChartModeByAxisId[IdProvider.PRIMARY_AXIS_ID] = ChartMode.None;

            m_mapChartModeByAxisId[IdProvider.SECONDARY_AXIS_ID] = ChartMode.None;

            ResetYAxisGrowByCommand = new RelayCommand<NumericAxis>(ResetYAxisGrowBy);

            // When this is false, MapBlankData stays empty until UpdateTradingTimeInfo builds it.
            // Until then RestoreSourceData has no template to lay out, and its lookup fails into
            // its own catch.
            if (bNeedToCreateBlankData)
            {
                CreateBlankSpace();//初始1min和1sec 0-30交易日數
            }
        }

        #endregion


        #region method
        /// <summary>
        /// 重置Y軸間距
        /// </summary>
        /// <param name="axis">軸</param>
        private void ResetYAxisGrowBy(NumericAxis axis)
        {
            // A null axis does nothing.
            if (axis == null)
            {
                return;
            }

            string strAxisId = axis.Id;
            // Auto range is forced to Always so the new GrowBy (8% of the range added below, 30%
            // above) applies at once. A task continuation restores the earlier setting after 100
            // ms. Axis ids other than the two known ones are ignored.
            switch (strAxisId)
            {
                case IdProvider.PRIMARY_AXIS_ID:
                    {
                        AutoRange autoRangeBak = PrimaryAutoRange;
                        PrimaryAutoRange = AutoRange.Always;
                        axis.GrowBy = new SciChart.Data.Model.DoubleRange(0.08, 0.30);
                        Task.Delay(100).ContinueWith((t) => PrimaryAutoRange = autoRangeBak);
                    }
                    break;
                case IdProvider.SECONDARY_AXIS_ID:
                    {
                        AutoRange autoRangeBak = SecondaryAutoRange;
                        SecondaryAutoRange = AutoRange.Always;
                        axis.GrowBy = new SciChart.Data.Model.DoubleRange(0.08, 0.30);
                        Task.Delay(100).ContinueWith((t) => SecondaryAutoRange = autoRangeBak);
                    }
                    break;
            }
        }

        /// <summary>
        /// 建立類別三線指標線
        /// </summary>
        /// <param name="strName">指標線名稱</param>
        /// <param name="daColor">顏色</param>
        /// <param name="bIsSecondaryYAxis">是否在副軸畫圖</param>
        internal void CreateLine(string strName, Color daColor, bool bIsSecondaryYAxis)
        {
            try
            {
                // A name that already exists is ignored, so a second call keeps the first line's
                // color and axis.
                if (m_mapDataSeriesByName.ContainsKey(strName))
                {
                    return;
                }

                var daRenderableSeries = new LineRenderableSeriesViewModel();

                var daLineStatus = new ChartLineControlViewModel();

                var daAnnotation = new AxisMarkerAnnotationViewModel();

                // The series, its marker and the per-axis name set must all point at the same
                // axis; RenderableSeries_MoveYAxis keeps them in step afterwards.
                if (bIsSecondaryYAxis)
                {
                    daRenderableSeries.YAxisId = IdProvider.SECONDARY_AXIS_ID;
                    daAnnotation.YAxisId = IdProvider.SECONDARY_AXIS_ID;
                    m_mapRenderableNameSetByAxisId[IdProvider.SECONDARY_AXIS_ID].Add(strName);
                }
                else
                {
                    daRenderableSeries.YAxisId = IdProvider.PRIMARY_AXIS_ID;
                    daAnnotation.YAxisId = IdProvider.PRIMARY_AXIS_ID;
                    m_mapRenderableNameSetByAxisId[IdProvider.PRIMARY_AXIS_ID].Add(strName);
                }

                // Stores for both intervals are created up front, so values for one interval are
                // kept while the other is shown. The received flags start false, so DrawPoint
                // queues ticks until history arrives.
                lock (m_objLockSourceData)
                {
                    //REAL min dataArray。each drawn line data fundamental structure
                    string strKey = $"{strName}-{IntervalType.Second}";
                    m_mapSourceData[strKey] = new SortedDictionary<DateTime, double>();
                    m_mapDataStatus[strKey] = DataStatus.None;
                    m_mapIsReceivedData[strKey] = false;
                    strKey = $"{strName}-{IntervalType.Minute}";
                    m_mapSourceData[strKey] = new SortedDictionary<DateTime, double>();
                    m_mapDataStatus[strKey] = DataStatus.None;
                    m_mapIsReceivedData[strKey] = false;
                }

                // DrawPoint enqueues only for names that have a queue, and the queue is created
                // here.
                m_mapDataSeriesByName[strName] = new XyDataSeries<DateTime, double>();
                m_mapRealDataQueue[strName] = new Queue<HoldRealData>();

                daRenderableSeries.DataSeries = m_mapDataSeriesByName[strName];
                daRenderableSeries.DataSeries.SeriesName = strName;
                m_mapRenderableSeriesByName[strName] = daRenderableSeries;
                ChartSeries.Add(daRenderableSeries);

                m_mapAnnotationsByName[strName] = daAnnotation;
                Annotations.Add(daAnnotation);

                // Each handler attached here is detached one by one in DeleteLine.
                daLineStatus.Initial(strName, daColor, true, daRenderableSeries, daAnnotation);
                daLineStatus.VisibleChanged += OnLineVisibleChanged;
                daLineStatus.RequestDeleteLine += OnRequestDeleteLine;
                daLineStatus.RequestEditLine += OnRequestEditLine;
                daLineStatus.RequestLineSetting += OnRequestLineSetting;
                daLineStatus.MoveYAxis += RenderableSeries_MoveYAxis;
                m_mapLineStatusByName[strName] = daLineStatus;
                LineStatusItem.Add(daLineStatus);

                UpdateYAxisVisible();

                // Fills the new series with the current interval's template and with any source
                // data already stored under this name.
                RestoreSourceData(strName);
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Removes the name from its old axis set before changing YAxisId, then adds it to the new
        /// set and retargets the marker. It finally refreshes axis visibility and asks the parent
        /// to redraw this chart's lines. An axis id without a set still changes the series but is
        /// not tracked.
        /// </summary>
        private void RenderableSeries_MoveYAxis(string name, string axisId)
        {
            if (m_mapRenderableSeriesByName.ContainsKey(name))
            {
                if (m_mapRenderableNameSetByAxisId.ContainsKey(m_mapRenderableSeriesByName[name].YAxisId))
                {
                    m_mapRenderableNameSetByAxisId[m_mapRenderableSeriesByName[name].YAxisId].Remove(name);
                }
                m_mapRenderableSeriesByName[name].YAxisId = axisId;
                if (m_mapRenderableNameSetByAxisId.ContainsKey(axisId))
                {
                    m_mapRenderableNameSetByAxisId[axisId].Add(name);
                }

            }
            if (m_mapAnnotationsByName.ContainsKey(name))
            {
                m_mapAnnotationsByName[name].YAxisId = axisId;
            }
            UpdateYAxisVisible();
            MainViewModel.UpdateLineByTargetChart(this);
        }
        /// <summary>
        /// 建立類別三柱狀體
        /// </summary>
        /// <param name="strName">指標線名稱</param>        
        /// <param name="paletteProvider">柱狀圖符色彩服務</param>
        /// <param name="bIsSecondaryYAxis">是否在副軸畫圖</param>
        internal void CreateColumn(string strName, IPaletteProvider paletteProvider, bool bIsSecondaryYAxis)
        {
            try
            {
                // Same set-up as CreateLine, but with a column series, no axis marker and no
                // legend event handlers. This path creates no received flags and no real-time
                // queue.
                if (!m_mapDataSeriesByName.ContainsKey(strName))
                {
                    var daRenderableSeries = new ColumnRenderableSeriesViewModel();

                    var daLineStatus = new ChartLineControlViewModel();


                    if (bIsSecondaryYAxis)
                    {
                        daRenderableSeries.YAxisId = IdProvider.SECONDARY_AXIS_ID;
                        m_mapRenderableNameSetByAxisId[IdProvider.SECONDARY_AXIS_ID].Add(strName);

                    }
                    else
                    {
                        daRenderableSeries.YAxisId = IdProvider.PRIMARY_AXIS_ID;
                        m_mapRenderableNameSetByAxisId[IdProvider.PRIMARY_AXIS_ID].Add(strName);
                    }

                    lock (m_objLockSourceData)
                    {
                        string strKey = $"{strName}-{IntervalType.Second}";
                        m_mapSourceData[strKey] = new SortedDictionary<DateTime, double>();
                        m_mapDataStatus[strKey] = DataStatus.None;

                        strKey = $"{strName}-{IntervalType.Minute}";
                        m_mapSourceData[strKey] = new SortedDictionary<DateTime, double>();
                        m_mapDataStatus[strKey] = DataStatus.None;
                    }

                    m_mapDataSeriesByName[strName] = new XyDataSeries<DateTime, double>();
                    daRenderableSeries.DataSeries = m_mapDataSeriesByName[strName];
                    daRenderableSeries.DataSeries.SeriesName = strName;
                    m_mapRenderableSeriesByName[strName] = daRenderableSeries;
                    ChartSeries.Add(daRenderableSeries);

                    // The palette provider supplies the column colors in place of a single line
                    // color.
                    daLineStatus.Initial(strName, daRenderableSeries, paletteProvider);

                    m_mapLineStatusByName[strName] = daLineStatus;
                    LineStatusItem.Add(daLineStatus);

                    UpdateYAxisVisible();

                    RestoreSourceData(strName);
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }


        /// <summary>
        /// 取得所有線的資訊
        /// </summary>
        /// <returns></returns>
        internal List<KeyValuePair<string, System.Type>> GetAllSeriesInfos()
        {
            // Pairs each series name with the runtime type of its data series, in dictionary
            // enumeration order.
            return m_mapRenderableSeriesByName.Select(i => new KeyValuePair<string, System.Type>(i.Key, i.Value.DataSeries.GetType())).ToList();
        }

        /// <summary>
        /// The three request handlers put the pane Title in front so listeners can tell which pane
        /// sent the request.
        /// </summary>
        private void OnRequestDeleteLine(string strName)
        {
            RequestDeleteLine?.Invoke(Title, strName);
        }
        private void OnRequestEditLine(string strName)
        {
            RequestEditLine?.Invoke(Title, strName);
        }
        private void OnRequestLineSetting(string strName)
        {
            RequestLineSetting?.Invoke(Title, strName);
        }


        /// <summary>
        /// 當線的顯示被更改時,觸發事件(通知外層做flag and 讀檔)
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="bIsLineVisible"></param>
        private void OnLineVisibleChanged(string strName, bool bIsLineVisible)
        {
            LineVisibleChanged?.Invoke(Title, strName, bIsLineVisible);
        }

        /// <summary>
        /// 刪除指標線 
        /// </summary>
        /// <param name="strName">指標線</param>
        internal void DeleteLine(string strName)
        {
            try
            {
                #region remove source data
                // Source stores and received flags for both intervals are removed under the source
                // lock. A concurrent AddValue therefore either writes before the removal or logs
                // the missing key afterwards.
                lock (m_objLockSourceData)
                {
                    string strKey = $"{strName}-{IntervalType.Second}";
                    if (m_mapSourceData.ContainsKey(strKey))
                    {
                        m_mapSourceData.Remove(strKey);
                    }
                    m_mapIsReceivedData.TryRemove(strKey, out bool bkRemove);


                    strKey = $"{strName}-{IntervalType.Minute}";
                    if (m_mapSourceData.ContainsKey(strKey))
                    {
                        m_mapSourceData.Remove(strKey);
                    }
                    m_mapIsReceivedData.TryRemove(strKey, out bkRemove);
                }
                #endregion remove source data
                if (m_mapAnnotationsByName.ContainsKey(strName))
                {
                    Annotations.Remove(m_mapAnnotationsByName[strName]);
                    m_mapAnnotationsByName.Remove(strName);
                }

                // The concurrent maps use TryRemove, so an unknown name passes through without
                // effect.
                m_mapDataSeriesByName.TryRemove(strName, out XyDataSeries<DateTime, double> objRemove);

                m_mapFilledTardingTimesByName.TryRemove(strName, out List<DateTime> dummy2);

                m_mapLatestValidTimeByName.TryRemove(strName, out DateTime dummy3);

                m_mapReplenishInfoByName.TryRemove(strName, out PointData dummy4);

                // The axis set is updated before the series entry is dropped, because its YAxisId
                // is read from that entry.
                if (m_mapRenderableSeriesByName.ContainsKey(strName))
                {
                    ChartSeries.Remove(m_mapRenderableSeriesByName[strName]);
                    m_mapRenderableNameSetByAxisId[m_mapRenderableSeriesByName[strName].YAxisId].Remove(strName);
                    m_mapRenderableSeriesByName.Remove(strName);
                }

                if (m_mapLineStatusByName.ContainsKey(strName))
                {
                    m_mapLineStatusByName[strName].VisibleChanged -= OnLineVisibleChanged;
                    m_mapLineStatusByName[strName].RequestDeleteLine -= OnRequestDeleteLine;
                    m_mapLineStatusByName[strName].RequestEditLine -= OnRequestEditLine;
                    m_mapLineStatusByName[strName].RequestLineSetting -= OnRequestLineSetting;
                    m_mapLineStatusByName[strName].MoveYAxis -= RenderableSeries_MoveYAxis;
                    LineStatusItem.Remove(m_mapLineStatusByName[strName]);
                    m_mapLineStatusByName.Remove(strName);
                }

                m_mapDatumValueByName.Remove(strName);
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 改變指標線在左下方排列的位置
        /// </summary>
        /// <param name="strName">指標線名稱</param>
        /// <param name="iIndex">改變後的Index</param>
        internal void ChangeLineIndex(string strName, int iIndex)
        {
            try
            {
                // The index is clamped to the list: with 5 items, 9 becomes 4 and -2 becomes 0.
                // The item is removed and then re-inserted, so the index means the position after
                // removal.
                if (m_mapLineStatusByName.ContainsKey(strName))
                {
                    if (iIndex < 0)
                    {
                        iIndex = 0;
                    }
                    else if (iIndex > m_mapLineStatusByName.Count - 1)
                    {
                        iIndex = m_mapLineStatusByName.Count - 1;
                    }
                    LineStatusItem.Remove(m_mapLineStatusByName[strName]);
                    LineStatusItem.Insert(iIndex, m_mapLineStatusByName[strName]);
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 取得原始DataArry資料
        /// </summary>
        /// <param name="strName">指標線名稱</param>
        /// <param name="enumType">秒或分</param>
        /// <returns></returns>
        internal SortedDictionary<DateTime, double> GetSourceData(string strName, IntervalType enumType)
        {
            // Returns the stored dictionary itself, so the caller sees later changes to it. An
            // unknown name or interval gives a fresh empty dictionary.
            string strKey = $"{strName}-{enumType}";
            lock (m_objLockSourceData)
            {
                if (m_mapSourceData.ContainsKey(strKey))
                {
                    return m_mapSourceData[strKey];
                }
            }
            return new SortedDictionary<DateTime, double>();
        }

        /// <summary>
        /// 設定線是否可見
        /// </summary>
        /// <param name="strName">線名稱</param>
        /// <param name="bIsVisible">是否可見</param>  
        internal void SetLineVisible(string strName, bool bIsVisible)
        {
            // Unknown names are ignored.
            if (m_mapLineStatusByName.ContainsKey(strName))
            {
                m_mapLineStatusByName[strName].SetLineVisible(bIsVisible);
            }
        }
        /// <summary>
        /// Return the line's visible or not
        /// </summary>
        /// <param name="strName">金融商品代號</param>        
        /// <returns></returns>
        internal bool GetLineVisible(string strName)
        {

            return m_mapLineStatusByName.ContainsKey(strName) ? m_mapLineStatusByName[strName].IsLineVisible : false;
        }

        /// <summary>
        /// 取得線的坐標軸 group All Commmodities belongs to one group of axis, and all those groups' axes are in one shared DX Chart
        /// </summary>
        /// <param name="strName">金融商品代號</param>
        /// <param name="axis">選取坐標軸</param>
        /// <returns></returns>
        internal string GetLineAxisId(string strName, string axis)
        {
            // Unknown names, and axis letters other than lowercase x or y, fall back to the
            // primary axis id.
            if (m_mapRenderableSeriesByName.ContainsKey(strName))
            {
                if (axis == "x")
                {
                    return m_mapRenderableSeriesByName[strName].XAxisId;
                }
                else if (axis == "y")
                {
                    return m_mapRenderableSeriesByName[strName].YAxisId;
                }
            }
            return IdProvider.PRIMARY_AXIS_ID;
        }
        internal void SetLineAxisId(string strName, string axis, string axisId)
        {
            // Only the y axis can be changed; any other axis letter is ignored.
            if (axis == "y")
            {
                RenderableSeries_MoveYAxis(strName, axisId);
            }
        }
        /// <summary>
        /// 設定線的外觀
        /// </summary>
        /// <param name="strName">金融商品代號</param>
        /// <param name="objColor">顏色</param>
        /// <param name="iThickness">寬度</param>
        internal void SetLineStyle(string strName, Color objColor, int iThickness)
        {
            if (m_mapLineStatusByName.ContainsKey(strName))
            {
                m_mapLineStatusByName[strName].SetLineStyle(objColor, iThickness);
            }
        }
        /// <summary>
        /// 取得線的外觀
        /// </summary>
        /// <param name="strName">金融商品代號</param>
        /// <param name="objColor">線顏色</param>
        /// <param name="iThickness">線寬</param>
        /// <returns></returns>
        internal bool GetLineStyle(string strName, out Color objColor, out int iThickness)
        {
            // An unknown name returns false with red and thickness 1, so callers must check the
            // result before using the outputs.
            if (m_mapLineStatusByName.ContainsKey(strName))
            {
                objColor = m_mapLineStatusByName[strName].LineColor.Color;
                iThickness = m_mapLineStatusByName[strName].LineThickness;

                return true;
            }
            else
            {
                objColor = Colors.Red;
                iThickness = 1;

                return false;
            }
        }
        /// <summary>
        /// 取得線的類型(k->Candle, default 光頭光尾)
        /// </summary>
        /// <param name="strName">金融商品代號</param>
        /// <param name="styleType">樣式</param>
        /// <returns></returns>
        internal bool GetLineStyleType(string strName, out SeriesStyleType styleType)
        {
            // An unknown name gives SeriesStyleType.Default and false.
            if (m_mapLineStatusByName.ContainsKey(strName))
            {
                styleType = m_mapLineStatusByName[strName].StyleType;

                return true;
            }
            else
            {
                styleType = SeriesStyleType.Default;

                return false;
            }
        }

        /// <summary>
        /// 設定線的類型(K棒或原始3條線)
        /// </summary>
        /// <param name="strName">金融商品代號</param>
        /// <param name="styleType">樣式</param>
        internal void SetLineStyleType(string strName, SeriesStyleType styleType)
        {
            if (m_mapLineStatusByName.ContainsKey(strName))
            {
                m_mapLineStatusByName[strName].StyleType = styleType;
            }
        }

        /// <summary>
        /// 取得指定線的數值(1.搜尋該線Annotation的值2.搜尋該線DataSeries的最末個值)
        /// </summary>
        /// <param name="strName">金融商品代號</param>        
        /// <returns></returns>
        internal object GetLastValue(string strName)
        {
            // Returns a boxed double from GetLatestValidYValue, which may be NaN for an empty
            // series. It returns null when the name has no renderable series or the lookup throws.
            try
            {
                if (m_mapRenderableSeriesByName.ContainsKey(strName))
                {
                    return GetLatestValidYValue(strName);
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
            return null;
        }

        /// <summary>
        /// whether the line has received its first data for the current interval
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        internal bool IsReceiveFirstData(string strName)
        {
            // Only the shown interval is checked; a line that has history only for the other
            // interval still reports false here.
            if (m_mapIsReceivedData.TryGetValue($"{strName}-{m_enumIntervalType}", out bool isReceivedData))
            {
                return isReceivedData;
            }
            return false;//not --> refresh line
        }

        internal void SetLineCanDrawData(string strName)
        {
            // Marks both intervals as received, so later DrawPoint calls draw at once instead of
            // queueing, even when no history has arrived.
            if (m_mapIsReceivedData != null)
            {
                m_mapIsReceivedData[$"{strName}-{IntervalType.Second}"] = true;
                m_mapIsReceivedData[$"{strName}-{IntervalType.Minute}"] = true;
            }
        }

        /// <summary>
        /// 加入點到線中（加入REAL 即時資料到container中 重新畫圖）
        /// </summary>
        /// <param name="strName">金融商品代號</param>
        /// <param name="daTime">日期</param>
        /// <param name="dValue">數值</param>
        internal void DrawPoint(string strName, DateTime daTime, double dValue)
        {
            // NaN ticks are dropped before anything is stored.
            if (double.IsNaN(dValue))
            {
                return;
            }

            // Until the first history for the shown interval arrives, ticks are buffered, and
            // AddRange replays them through DrawPointHelper once that history is in place. A name
            // without a queue does not keep the tick.
            if (m_mapIsReceivedData.TryGetValue($"{strName}-{m_enumIntervalType}", out bool isReceivedData) && isReceivedData)
            {
                DrawPointHelper(strName, daTime, dValue);
            }
            else
            {
                lock (m_objLockRealData)
                {
                    Queue<HoldRealData> arrData;
                    if (m_mapRealDataQueue.TryGetValue(strName, out arrData))
                    {
                        arrData.Enqueue(new HoldRealData(strName, daTime, dValue));
                    }
                }
            }

        }
        internal string GetFirstVisibleLineName()
        {
            try
            {
                // Returns an empty string when no line is visible.
                return LineStatusItem.FirstOrDefault(i => i.IsLineVisible)?.Name ?? "";
            }
            catch { }
            return "";
        }

        protected void DrawPointHelper(string strName, DateTime daTime, double dValue)
        {
            // Ticks outside drawable trading time are skipped. Kept ticks continue with the time
            // that TryGetDrawableTime returns.
            if (!GlobalFunction.TryGetDrawableTime(daTime, m_arrTradingTimeInfo, out daTime))
            {
                return;
            }

            // A new PointData is created for a name's first tick, to hold the previous point for
            // gap filling.
            if (!m_mapReplenishInfoByName.ContainsKey(strName))
            {
                m_mapReplenishInfoByName[strName] = new PointData();
            }

            //if it's first data of close time, don't need to replenish time
            if (!CheckIsCloseTime(m_mapReplenishInfoByName[strName].TradeingTime))
            {
                // Gaps are filled only when the previous tick is less than 48 hours earlier. For
                // example, a tick 3 hours after the last one fills every tradable second and
                // minute in between with the previous value, while a tick after a longer break
                // does not.
                if ((daTime - m_mapReplenishInfoByName[strName].TradeingTime).TotalHours < 48)
                {
                    ReplenishTime(strName, m_mapReplenishInfoByName[strName].TradeingTime, daTime, m_mapReplenishInfoByName[strName].Value);
                }
            }

            // The stored point is updated before the stores and the chart are written, so the next
            // tick fills its gap starting from this one.
            m_mapReplenishInfoByName[strName].TradeingTime = daTime;
            m_mapReplenishInfoByName[strName].Value = dValue;

            // Both interval stores receive every tick, so switching the interval later finds
            // current data. Draw writes only into the series of the shown interval.
            AddValue(strName, daTime, dValue, IntervalType.Second, true);
            AddValue(strName, daTime, dValue, IntervalType.Minute, true);

            Draw(strName, daTime, dValue, true, true);
        }

        /// <summary>
        /// 畫圖(從原始資料container 取資料重新畫圖 這支method不做任何更動原始container的code)
        /// </summary>
        /// <param name="strName">金融商品代號</param>
        /// <param name="daTime">時間</param>
        /// <param name="dValue">數值</param>
        /// <param name="bNeedToUpdateAnno">是否需要更新y軸刻度</param>
        private void Draw(string strName, DateTime daTime, double dValue, bool bNeedToUpdateAnno, bool bIsRealTime)
        {
            try
            {
                // Names without a displayed series are ignored.
                if (string.IsNullOrEmpty(strName) || !m_mapDataSeriesByName.ContainsKey(strName))
                {
                    return;
                }
                daTime = AdjustPeriodTime(daTime, m_enumIntervalType, m_iInterval, bIsRealTime);//get current time, ex:14:00:04 + 5 seconds = 14:00:09

                XyDataSeries<DateTime, double> mapDataSeries = m_mapDataSeriesByName[strName];
                // The axis mode of the series decides the plotted value: the raw value in None, or
                // a value relative to the line's datum in Percentage and Changed.
                ChartMode mode = m_mapChartModeByAxisId[m_mapRenderableSeriesByName[strName].YAxisId];
                var dCaculateValue = CalculateMode(strName, dValue, mode);


                lock (mapDataSeries.SyncRoot) // updates must be synchronized
                {
                    // While the series still ends in a template slot (year before 2000),
                    // everything from the slot with the new point's time of day to the end is
                    // removed, so the first real point takes that slot's place.
                    if (mapDataSeries.XValues.Count > 0)
                    {
                        if (mapDataSeries.XValues.Last().Year < 2000)
                        {
                            for (int i = mapDataSeries.XValues.Count - 1; i >= 0; i--)
                            {
                                if (mapDataSeries.XValues[i].ToString("HH:mm:ss") == daTime.ToString("HH:mm:ss"))
                                {
                                    mapDataSeries.RemoveRange(i, mapDataSeries.XValues.Count - i);
                                    break;
                                }
                            }
                        }
                    }

                    // First case: an empty series, or a point later than the last x value. The
                    // point is appended and becomes the latest valid time.
                    if (mapDataSeries.XValues.Count == 0 || (DateTime)mapDataSeries.XMax < daTime)//第一筆資料   or   有數值並且新時間>資料的最後時間
                    {
                        mapDataSeries.Append(daTime, dCaculateValue);//new value out of blank space

                        m_mapLatestValidTimeByName[strName] = daTime;

                        // Today's minute list is rebuilt only when it is missing or when the new
                        // point lies past its last entry, so it follows the day of the newest
                        // point.
                        if (m_arrTodayTradingTimes == null || (m_arrTodayTradingTimes.Count > 0 && daTime > m_arrTodayTradingTimes.Last()))
                        {
                            m_arrTodayTradingTimes = CreateTodayTradingTimes(daTime);
                        }

                        FillSeriesTodayTradingTimes(strName);


                        // When the first legend item is hidden, its series is extended with a NaN
                        // point at this time if it ends earlier.
                        if (LineStatusItem.Count > 0 && !LineStatusItem[0].IsLineVisible && m_mapDataSeriesByName.TryGetValue(LineStatusItem[0].Name, out XyDataSeries<DateTime, double> series1))
                        {
                            if ((DateTime)series1.XMax < daTime)
                            {
                                series1.Append(daTime, double.NaN);
                            }
                        }
                    }
                    else if (mapDataSeries.XValues.Count != 0 && mapDataSeries.XValues.Contains(daTime)) //if contains time need to been update
                    {
                        mapDataSeries.Update(daTime, dCaculateValue);
                        m_mapLatestValidTimeByName[strName] = daTime;
                        FillSeriesTodayTradingTimes(strName);
                    }
                    else
                    {
                        // Third case: an earlier time that is not in the series. If the time lies
                        // before the first real point, the template slot with the same time of day
                        // is searched backwards; the slots from it up to the first real point are
                        // removed, and the point is inserted there. Otherwise nothing is written.
                        int iIndex = GetStartIndex(mapDataSeries);

                        if (mapDataSeries.XValues[iIndex] > daTime) // real time data value has delay and not belonged to today and broken the blank space
                        {
                            for (int i = iIndex - 1; i >= 0; i--)
                            {
                                if (mapDataSeries.XValues[i].ToString("HH:mm:ss") == daTime.ToString("HH:mm:ss"))
                                {
                                    mapDataSeries.RemoveRange(i, iIndex - i);
                                    mapDataSeries.Insert(i, daTime, dCaculateValue);
                                    break;
                                }
                            }

                        }
                    }



                    // In fixed-days mode the padding list is trimmed through the drawn time. For
                    // example, with padding 10:01 to 10:05 and a point at 10:03, entries 10:01 to
                    // 10:03 are dropped, leaving 10:04 and 10:05.
                    if (MainViewModel.IsFixedDays && m_mapFilledTardingTimesByName.TryGetValue(strName, out List<DateTime> arrFilledTime))
                    {
                        int iIndex = arrFilledTime.IndexOf(daTime);
                        if (iIndex != -1)
                        {
                            arrFilledTime.RemoveRange(0, iIndex + 1);
                        }
                    }
                }

                // ReplenishTime passes false here, so only the real tick updates the marker and
                // the legend.
                if (bNeedToUpdateAnno)
                {
                    UpdateAnnotation(strName, dCaculateValue, mode);
                    UpdateLineStatusValue(strName, dCaculateValue);
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }



        /// <summary>
        /// add receiving real history data and instant data  to arrDataSeries and fill up blank space if date exceed the limit
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="daTime"></param>
        /// <param name="dValue"></param>
        /// <param name="enumType"></param>
        private void AddValue(string strName, DateTime daTime, double dValue, IntervalType enumType, bool bIsRealTime = false)
        {
            try
            {
                // Stores one raw value in the store for that name and interval; a later value for
                // the same time overwrites the earlier one.
                string strKey = $"{strName}-{enumType}";

                // Minute stores key values by minute. Real-time ticks go through ConvertToMinTime
                // and move back one minute when the result leaves drawable time although the tick
                // itself was drawable. History goes through ConvertToZeroSecond instead.
                if (enumType == IntervalType.Minute)
                {
                    if (bIsRealTime)
                    {
                        bool bCanDraw = GlobalFunction.CanDraw(daTime, m_arrTradingTimeInfo);
                        daTime = GlobalFunction.ConvertToMinTime(daTime);
                        if (bCanDraw && !GlobalFunction.CanDraw(daTime, m_arrTradingTimeInfo))//大部份是在移除時間產生的問題
                        {
                            daTime = daTime.AddMinutes(-1);
                        }
                    }
                    else
                    {
                        daTime = GlobalFunction.ConvertToZeroSecond(daTime);
                    }
                }

                // An unknown key is logged rather than created, so values for a deleted line are
                // not stored again.
                lock (m_objLockSourceData)
                {
                    if (m_mapSourceData.ContainsKey(strKey))
                    {
                        m_mapSourceData[strKey][daTime] = dValue;
                    }
                    else
                    {
                        m_objLog.WriteLog($"cannot find {strName} in SourceData");
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 加入線段歷史資料
        /// </summary>
        /// <param name="strName">金融商品代號</param>
        /// <param name="arrData">線段歷史資料</param>
        /// <param name="enumType">秒或分</param>
        internal void AddHistoryData(string strName, List<PointData> arrData, IntervalType enumType)
        {
            // A null or empty batch changes nothing, not even a Querying status, so
            // ProcessInsufficientData keeps treating that line as waiting.
            if (arrData == null || arrData.Count == 0)
            {
                return;
            }
            // The status key uses the shown interval rather than enumType, so only the shown
            // interval's Querying state is cleared.
            string strKey = $"{strName}-{m_enumIntervalType}";

            var arrDaPointData = new List<PointData>();
            //remove wrong data
            foreach (var item in arrData)
            {
                // Points outside drawable time are dropped. Kept points have the adjusted time
                // written back into the caller's PointData objects.
                if (GlobalFunction.TryGetDrawableTime(item.TradeingTime, m_arrTradingTimeInfo, out DateTime DaFinalTime))
                {
                    item.TradeingTime = DaFinalTime;
                    arrDaPointData.Add(item);
                }
            }

            // AddRange runs before the status reset, so a follow-up request already finds the new
            // data in the source store.
            AddRange(strName, arrDaPointData, enumType);

            if (m_mapDataStatus.ContainsKey(strKey) && m_mapDataStatus[strKey] == DataStatus.Querying)
            {
                m_mapDataStatus[strKey] = DataStatus.None;
            }
        }

        /// <summary>
        /// 加入線段歷史資料
        /// </summary>
        /// <param name="strName">金融商品代號</param>
        /// <param name="arrDaPointData">線段歷史資料</param>
        /// <param name="enumType">秒或分</param>
        private void AddRange(string strName, List<PointData> arrDaPointData, IntervalType enumType)
        {
            try
            {
                if (arrDaPointData == null || arrDaPointData.Count == 0)
                {
                    return;
                }

                // Every point goes into the raw store first. The displayed series changes only
                // when enumType is the shown interval.
                foreach (var item in arrDaPointData)
                {
                    AddValue(strName, item.TradeingTime, item.Value, enumType);
                }

                if (m_enumIntervalType == enumType && m_mapDataSeriesByName.ContainsKey(strName))
                {
                    var mapDataSeries = m_mapDataSeriesByName[strName];
                    ChartMode mode = m_mapChartModeByAxisId[m_mapRenderableSeriesByName[strName].YAxisId];

                    var mapDataTemp = new SortedDictionary<DateTime, double>();
                    lock (mapDataSeries.SyncRoot) // updates must be synchronized
                    {
                        // This is the index of the first real point, or the last index when the
                        // series holds only template slots.
                        int iDataSeriesStartIndex = GetStartIndex(mapDataSeries); // real data index



                        //將<時間,值>批次轉換至mapDataTemp中
                        for (int i = 0; i < arrDaPointData.Count; i++)
                        {
                            // History is grouped into the shown interval's buckets. When several
                            // points share a bucket, the one later in the batch wins.
                            DateTime time = AdjustPeriodTime(arrDaPointData[i].TradeingTime, m_enumIntervalType, m_iInterval);
                            mapDataTemp[time] = arrDaPointData[i].Value;
                        }

                        List<DateTime> arrTempKeys = mapDataTemp.Keys.ToList();

                        // Template-only case. The template is trimmed after the slot that matches
                        // the time of day of the last history bucket. As many trailing slots as
                        // there are buckets are then removed and the history appended, so the
                        // history replaces template slots one for one.
                        if (mapDataSeries.XValues[iDataSeriesStartIndex].Year < 2000)//initial immediately, no history data
                        {
                            for (int i = mapDataSeries.XValues.Count - 1; i >= 0; i--)//remove inappropriate(blank) data
                            {
                                if (mapDataSeries.XValues[i].ToString("HH:mm:ss") == arrTempKeys[mapDataTemp.Keys.Count - 1].ToString("HH:mm:ss"))
                                {
                                    mapDataSeries.RemoveRange(i + 1, mapDataSeries.XValues.Count - i - 1);
                                    break;
                                }
                            }

                            mapDataSeries.RemoveRange(mapDataSeries.Count - mapDataTemp.Keys.Count, mapDataTemp.Keys.Count);//要增加[開始計算時間-起始時間]map.count長度的時間陣列，因此刪除[起始時間]map.count長度時間陣列 

                            mapDataSeries.Append(mapDataTemp.Keys, mapDataTemp.Values);
                        }
                        else
                        {

                            // Mixed case: the existing real points and the new buckets are merged
                            // by time, and removeOffset counts the buckets that were not already
                            // present.
                            SortedDictionary<DateTime, double> mapRangeDataTemp = new SortedDictionary<DateTime, double>();


                            int removeOffset = 0;
                            for (int i = iDataSeriesStartIndex; i < mapDataSeries.XValues.Count; i++)
                            {
                                mapRangeDataTemp[mapDataSeries.XValues[i]] = mapDataSeries.YValues[i];
                            }
                            for (int i = 0; i < arrTempKeys.Count; i++)
                            {
                                if (!mapRangeDataTemp.ContainsKey(arrTempKeys[i]))
                                {
                                    removeOffset++;
                                }
                                mapRangeDataTemp[arrTempKeys[i]] = mapDataTemp[arrTempKeys[i]];
                            }

                            // The start moves back by the number of new times, so the same number
                            // of template slots gives way. Example: start 100 with 20 real points
                            // and 30 buckets, 25 of them new, gives start 75. Slots from 75 to the
                            // end (25 template plus 20 real) are then replaced by the 45 merged
                            // points.
                            iDataSeriesStartIndex -= removeOffset;

                            // A negative start means there are more new points than template
                            // slots. The series is then rebuilt from the merged data without its
                            // oldest entries; for example, start -3 drops the first 3.
                            if (iDataSeriesStartIndex < 0)
                            {
                                mapDataSeries.Clear();
                                mapDataSeries.Append(mapRangeDataTemp.Keys.Skip(-iDataSeriesStartIndex), mapRangeDataTemp.Values.Skip(-iDataSeriesStartIndex));
                            }
                            else
                            {
                                mapDataSeries.RemoveRange(iDataSeriesStartIndex, mapDataSeries.XValues.Count - iDataSeriesStartIndex);
                                mapDataSeries.Append(mapRangeDataTemp.Keys, mapRangeDataTemp.Values);
                            }

                        }

                        // The first history for the shown interval switches the line to live
                        // drawing: the flag is set, the latest time and today's minutes are
                        // updated, padding is added, and buffered ticks are replayed. The replay
                        // runs while this thread holds the series SyncRoot; Monitor locks are
                        // reentrant, so Draw's lock on it does not block.
                        string strKey = $"{strName}-{m_enumIntervalType}";
                        if (m_mapIsReceivedData.TryGetValue(strKey, out bool bIsReceivedData))
                        {
                            if (!bIsReceivedData)
                            {
                                m_objLog.WriteLog("received first history data");
                                m_mapIsReceivedData[strKey] = true;

                                m_mapLatestValidTimeByName[strName] = arrTempKeys.Last();
                                var daEndTime = (DateTime)mapDataSeries.XMax;
                                if (m_arrTodayTradingTimes == null || (m_arrTodayTradingTimes.Count > 0 && daEndTime > m_arrTodayTradingTimes.Last()))
                                {
                                    m_arrTodayTradingTimes = CreateTodayTradingTimes(daEndTime);
                                }

                                FillSeriesTodayTradingTimes(strName);

                                lock (m_objLockRealData)
                                {
                                    Queue<HoldRealData> arrData;
                                    if (m_mapRealDataQueue.TryGetValue(strName, out arrData))
                                    {
                                        while (arrData.Count > 0)
                                        {
                                            var daItem = arrData.Dequeue();
                                            DrawPointHelper(daItem.Name, daItem.Time, daItem.Value);
                                        }
                                    }
                                }

                                // The marker and legend are then set from the latest real value of
                                // the series.
                                if (mapDataSeries.Count != 0)
                                {
                                    double d1 = GetLatestValidYValue(strName);
                                    UpdateAnnotation(strName, d1, mode);
                                    UpdateLineStatusValue(strName, d1);
                                }
                            }
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }
        internal void FillAllSeriesTodayTradingTimes()
        {
            // Pads every line in fixed-days mode, and does nothing while today's minute list is
            // not built yet.
            if (!MainViewModel.IsFixedDays)
            {
                return;
            }

            if (m_arrTodayTradingTimes == null || m_arrTodayTradingTimes.Count == 0)
            {
                return;
            }

            foreach (var item in m_mapDataSeriesByName.Keys)
            {
                FillSeriesTodayTradingTimes(item);
            }
        }

        /// <summary>
        /// Appends NaN slots for the rest of today's trading minutes after the line's latest real
        /// time, so in fixed-days mode the x axis already reaches the end of the session. Example:
        /// with today running from 08:46 to 13:45 and the last real point at 13:40, slots 13:41 to
        /// 13:45 are appended and recorded as filled times.
        /// </summary>
        private void FillSeriesTodayTradingTimes(string strName)
        {
            if (!MainViewModel.IsFixedDays)
            {
                return;
            }


            if (m_arrTodayTradingTimes == null || m_arrTodayTradingTimes.Count == 0)
            {
                return;
            }

            // A line that already has padding is left alone. ClearSeriesFilledTradingTimes or a
            // reset of the mode must remove its entry before the line can be padded again.
            if (m_mapFilledTardingTimesByName.ContainsKey(strName))
            {
                return;
            }

            if (m_mapDataSeriesByName.TryGetValue(strName, out XyDataSeries<DateTime, double> mapDataSeries))
            {
                lock (mapDataSeries.SyncRoot)
                {
                    if (!m_mapFilledTardingTimesByName.ContainsKey(strName) || (m_mapFilledTardingTimesByName[strName].Last() < m_arrTodayTradingTimes.Last()))
                    {
                        // The x-axis label provider is told the last trading minute of today.
                        MainViewModel.XAxisLabelProvider.DisplayLimitTime = m_arrTodayTradingTimes.Last();

                        if (!m_mapLatestValidTimeByName.TryGetValue(strName, out DateTime daEndTime))
                        {
                            daEndTime = (DateTime)mapDataSeries.XMax;
                        }

                        // The latest real time must match a minute in today's list exactly. If it
                        // is the last minute, nothing is needed. If it is absent, for example a
                        // second-interval time such as 10:00:05, no padding is added.
                        int iIndex = m_arrTodayTradingTimes.IndexOf(daEndTime);
                        if (iIndex == m_arrTodayTradingTimes.Count - 1)
                        {
                            return;
                        }


                        if (iIndex != -1)
                        {
                            var arrNeedAppendTime = m_arrTodayTradingTimes.GetRange(iIndex + 1, m_arrTodayTradingTimes.Count - iIndex - 1);
                            double[] arrValue = new double[arrNeedAppendTime.Count];
                            for (int i = 0; i < arrValue.Length; i++)
                            {
                                arrValue[i] = double.NaN;
                            }
                            // Slots are appended only when they lie after the current last x
                            // value. The list is recorded even when nothing was appended.
                            if (arrNeedAppendTime[0] > (DateTime)mapDataSeries.XMax)
                            {
                                mapDataSeries.Append(arrNeedAppendTime, arrValue);
                            }
                            m_mapFilledTardingTimesByName[strName] = arrNeedAppendTime;
                        }



                    }
                }
            }

        }

        /// <summary>
        /// Lists every minute of each session on the day of the given time, from one minute after
        /// the open through the close. Example: a session from 08:45 to 13:45 gives 08:46 to 13:45,
        /// which is 300 entries.
        /// </summary>
        internal List<DateTime> CreateTodayTradingTimes(DateTime time)
        {
            List<DateTime> result = new List<DateTime>();
            var iYear = time.Year;
            var iMonth = time.Month;
            var iDay = time.Day;

            foreach (var timeInfo in m_arrTradingTimeInfo)
            {
                DateTime daOpenTime = new DateTime(iYear, iMonth, iDay, timeInfo.OpenTime.Hours, timeInfo.OpenTime.Minutes, 0).AddMinutes(1);
                DateTime daCloseTime = new DateTime(iYear, iMonth, iDay, timeInfo.CloseTime.Hours, timeInfo.CloseTime.Minutes, 0);

                // With night trading, a time after hour 18 moves morning session times to the next
                // day, and a time at or before hour 18 moves evening session times to the previous
                // day. Either way the list covers the trading day the given time belongs to.
                if (m_bIsNightTrading && time.Hour > 18)
                {
                    if (daOpenTime.Hour <= 18)
                    {
                        daOpenTime = daOpenTime.AddDays(1);
                    }
                    if (daCloseTime.Hour <= 18)
                    {
                        daCloseTime = daCloseTime.AddDays(1);
                    }

                }
                else if (m_bIsNightTrading && time.Hour <= 18)
                {
                    if (daOpenTime.Hour > 18)
                    {
                        daOpenTime = daOpenTime.AddDays(-1);
                    }
                    if (daCloseTime.Hour > 18)
                    {
                        daCloseTime = daCloseTime.AddDays(-1);
                    }
                }

                while (daOpenTime <= daCloseTime)
                {
                    result.Add(daOpenTime);
                    daOpenTime = daOpenTime.AddMinutes(1);
                }
            }
            return result;
        }

        internal void ClearAllSeriesFilledTradingTimes()
        {
            // Runs ClearSeriesFilledTradingTimes for every series.
            foreach (var item in m_mapDataSeriesByName.Keys)
            {
                ClearSeriesFilledTradingTimes(item);
            }
        }

        internal void ClearSeriesFilledTradingTimes(string strName)
        {
            // Removes the padding record, then cuts the series at the first padded time, found by
            // exact match. If that time is no longer in the series, only the record is dropped.
            if (!m_mapFilledTardingTimesByName.TryRemove(strName, out List<DateTime> arrFilledTardingTimes))
            {
                return;
            }

            if (!m_mapDataSeriesByName.TryGetValue(strName, out XyDataSeries<DateTime, double> mapDataSeries))
            {
                return;
            }

            lock (mapDataSeries.SyncRoot)
            {
                DateTime daTime = arrFilledTardingTimes.FirstOrDefault();
                int iIndex = mapDataSeries.FindIndex(daTime, SciChart.Charting.Common.Extensions.SearchMode.Exact);
                if (iIndex != -1)
                {
                    mapDataSeries.RemoveRange(iIndex, mapDataSeries.Count - iIndex);
                }
            }
        }
        internal void ClearAllLineData()
        {
            // Empties every displayed series, templates included. The source stores are untouched,
            // so RestoreSourceData can rebuild the series.
            foreach (var item in m_mapDataSeriesByName.Values)
            {
                lock (item.SyncRoot)
                {
                    item.Clear();
                }
            }
        }
        /// <summary>
        /// replenish time and blank space between 2 simulate real time data
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="daLastTime"></param>
        /// <param name="daTime"></param>
        private void ReplenishTime(string strName, DateTime daLastTime, DateTime daTime, double dValue)
        {
            try
            {
                // Fills the gap between the previous tick and the new one with the previous value.
                // Example: a previous tick at 10:00:02 with value 5 and a new tick at 10:00:05
                // store 5 at 10:00:03 and 10:00:04. The minute loop starts at 10:01:02, which is
                // not before 10:00:05, so no minutes are added.
                DateTime daTempReplenishTime = daLastTime.AddSeconds(1);
                while (daTempReplenishTime < daTime)
                {
                    if (GlobalFunction.CanDraw(daTempReplenishTime, m_arrTradingTimeInfo))
                    {
                        AddValue(strName, daTempReplenishTime, dValue, IntervalType.Second, true);
                        // Only the shown interval is drawn, and the other interval's store is
                        // still filled. Draw is told not to touch the marker.
                        if (m_enumIntervalType == IntervalType.Second)
                        {
                            Draw(strName, daTempReplenishTime, dValue, false, true);
                        }
                    }
                    daTempReplenishTime = daTempReplenishTime.AddSeconds(1);
                }

                daTempReplenishTime = daLastTime.AddMinutes(1);
                while (daTempReplenishTime < daTime)
                {
                    if (GlobalFunction.CanDraw(daTempReplenishTime, m_arrTradingTimeInfo))
                    {
                        AddValue(strName, daTempReplenishTime, dValue, IntervalType.Minute, true);

                        if (m_enumIntervalType == IntervalType.Minute)
                        {
                            Draw(strName, daTempReplenishTime, dValue, false, true);
                        }
                    }
                    daTempReplenishTime = daTempReplenishTime.AddMinutes(1);
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// adjust time and make it valid 調整X軸DrawPoint
        /// </summary>
        /// <param name="objTime">時間</param>
        /// <param name="enumIntervalType">選取秒或分</param>
        /// <param name="iInterval">秒間格</param>
        /// <param name="bIsRealTime"></param>
        /// <returns></returns>
        private DateTime AdjustPeriodTime(DateTime objTime, IntervalType enumIntervalType, int iInterval, bool bIsRealTime = false)
        {
            // Rounds a time up to the end of its interval bucket.
            if (iInterval == 0)
            {
                iInterval = 1;
            }
            int iTemp;
            int iRetVal;
            DateTime daTemp;
            if (enumIntervalType == IntervalType.Second)
            {
                iTemp = objTime.Second;
                if (iInterval != 1)
                {
                    // Example: second 4 with interval 5 gives ceil(4/5)*5 = 5, so 14:00:04 becomes
                    // 14:00:05. Second 57 with interval 15 gives 60, so 14:00:57 becomes 14:01:00.
                    // Second 0 stays where it is.
                    iTemp = (int)Math.Ceiling((decimal)objTime.Second / (decimal)iInterval) * iInterval;
                }

                iRetVal = iTemp - objTime.Second;
                daTemp = objTime.AddSeconds(iRetVal);//get current time, ex:14:00:04 + 5 seconds = 14:00:09
            }
            else
            {
                // Minute mode first normalises the time the same way AddValue does, then rounds
                // the minute up. For example, minute 7 with interval 5 gives 10, so 09:07 becomes
                // 09:10.
                if (bIsRealTime)
                {
                    bool bCanDraw = GlobalFunction.CanDraw(objTime, m_arrTradingTimeInfo);
                    objTime = GlobalFunction.ConvertToMinTime(objTime);
                    if (bCanDraw && !GlobalFunction.CanDraw(objTime, m_arrTradingTimeInfo))//fix probabilistic error, always handle retains time
                    {
                        objTime = objTime.AddMinutes(-1);
                    }
                }
                else
                {
                    objTime = GlobalFunction.ConvertToZeroSecond(objTime);
                }
                iTemp = (int)Math.Ceiling((decimal)objTime.Minute / (decimal)iInterval) * iInterval;
                iRetVal = iTemp - objTime.Minute;
                daTemp = objTime.AddMinutes(iRetVal);//由於已除去秒數，大部份的時候還是用分
            }
            return daTemp;
        }

        /// <summary>
        /// update Y axis Mark
        /// </summary>
        /// <param name="strName">金融商品代號</param>
        /// <param name="dValue">數值</param>
        /// <param name="mode">t漲跌幅/原始數值</param>
        private void UpdateAnnotation(string strName, double dValue, ChartMode mode)
        {
            try
            {
                // Columns have no marker, so only lines are updated. The marker is hidden when the
                // display type is Change or when the line is hidden.
                if (m_mapAnnotationsByName.ContainsKey(strName))
                {
                    m_mapAnnotationsByName[strName].IsHidden = MainViewModel.YAxisDisplayType == YAxisDisplayType.Change || !m_mapLineStatusByName[strName].IsLineVisible;
                    m_mapAnnotationsByName[strName].Y1 = dValue;
                    m_mapAnnotationsByName[strName].FormattedValue = GetYAxisAnnotationFormattedValue(strName, dValue, mode);

                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        ///Old Version update all series YAxis Annotation (update based on Mode Percentage/Changed/Others)
        /// </summary>
        public void UpdateAllSeriesDisplayValue()
        {
            try
            {
                var arrLastKeys = m_mapAnnotationsByName.Keys.ToList();
                // Recomputes the marker and legend text of every series from its latest real
                // value, using each axis's current mode.
                foreach (var item in m_mapDataSeriesByName)
                {
                    string strKey = item.Key;

                    double dLastValue = GetLatestValidYValue(strKey);

                    ChartMode mode = m_mapChartModeByAxisId[m_mapRenderableSeriesByName[strKey].YAxisId];
                    UpdateAnnotation(strKey, dLastValue, mode);
                    UpdateLineStatusValue(strKey, dLastValue);
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }
        private void UpdateLineStatusValue(string strName, double dValue)
        {
            // While the mouse is over the chart the legend shows cursor values, so live updates
            // are skipped here; OnChartMouseLeave restores them.
            if (!m_bIsMouseHover)
            {
                for (int i = 0; i < LineStatusItem.Count; i++)
                {
                    if (LineStatusItem[i].Name == strName)
                    {
                        ChartMode mode = m_mapChartModeByAxisId[m_mapRenderableSeriesByName[strName].YAxisId];
                        LineStatusItem[i].Value = ConvertValueToString(dValue, mode);
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// 取得Y軸註記的文字
        /// </summary>
        /// <param name="strName">指標線名稱</param>
        /// <param name="dValue">數值</param>
        /// <param name="mode">Mode 顯示/漲跌幅</param>
        /// <returns></returns>
        private string GetYAxisAnnotationFormattedValue(string strName, double dValue, ChartMode mode)
        {
            try
            {
                // Changed shows the difference with the axis decimals, and Percentage shows two
                // decimals plus %. None with the Price display shows the raw value. Every other
                // case falls through to the value plus its change text.
                switch (mode)
                {
                    case ChartMode.Changed:
                        return dValue.ToString($"F{m_iYAxisDecimalPoint}");
                    case ChartMode.Percentage:
                        return dValue.ToString("F2") + "%";
                    case ChartMode.None:
                        if (MainViewModel.YAxisDisplayType == YAxisDisplayType.Price)
                        {
                            return dValue.ToString($"F{m_iYAxisDecimalPoint}");
                        }
                        break;
                }
                //顯示漲跌
                int rangeMin = MainViewModel.VisibleRange.Min;
                if (MainViewModel.IsFixedDays && MainViewModel.VisibleRangeLimit != null)
                {
                    rangeMin = MainViewModel.VisibleRangeLimit.Min - 1;
                }
                if (rangeMin < 0)
                {
                    rangeMin = 0;
                }
                if (!m_mapDataSeriesByName.ContainsKey(strName))
                {
                    return dValue.ToString($"F{m_iYAxisDecimalPoint}");
                }
                else
                {
                    var mapDataSeries = m_mapDataSeriesByName[strName];
                    lock (mapDataSeries.SyncRoot)
                    {
                        if (mapDataSeries.YValues.Count > rangeMin)
                        {
                            var dRefValue = mapDataSeries.YValues[rangeMin];
                            if (double.IsNaN(dRefValue))
                            {
                                for (int i = rangeMin; i < mapDataSeries.Count; i++)
                                {
                                    if (!double.IsNaN(mapDataSeries.YValues[i]))
                                    {
                                        dRefValue = mapDataSeries.YValues[i];
                                        break;
                                    }
                                }
                            }

                            // A reference near 0 or 1 gives no percentage. Example: reference 50,
                            // value 52 and 2 decimals give (52/50-1)*100 = 4, shown as 52.00 above
                            // 4.00%. A negative reference flips the formula: reference -50 and
                            // value -40 give (1-0.8)*100 = 20.
                            if (!double.IsNaN(dRefValue) && !dRefValue.AlmostEqual(0) && !dRefValue.AlmostEqual(1))
                            {
                                double dIncrese;
                                if (dRefValue > 0)
                                {
                                    dIncrese = (dValue / dRefValue - 1) * 100;
                                }
                                else
                                {
                                    dIncrese = (1 - dValue / dRefValue) * 100;
                                }
                                dIncrese = Math.Round(dIncrese, 2, MidpointRounding.AwayFromZero);
                                return $"{dValue.ToString($"F{m_iYAxisDecimalPoint}")}\n{dIncrese:F2}%";
                            }
                            else//若除法出現NaN,Infinity等情況，直接顯示value
                            {
                                return dValue.ToString($"F{m_iYAxisDecimalPoint}");
                            }
                        }
                        else
                        {
                            return dValue.ToString($"F{m_iYAxisDecimalPoint}");
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
            return dValue.ToString($"F{m_iYAxisDecimalPoint}");

        }

        private string ConvertValueToString(double dValue, ChartMode mode)
        {
            // NaN is written as the NaN text with no % sign. Percentage values use default
            // formatting plus %, and all other modes use the axis decimal places.
            if (double.IsNaN(dValue))
            {
                return $"{double.NaN}";
            }
            if (mode == ChartMode.Percentage)
            {
                return dValue.ToString() + "%";
            }
            return dValue.ToString($"f{m_iYAxisDecimalPoint}");
        }

        /// <summary>
        /// 計算當前時間的Index(Maintain every series static blank, No need to validate the data using binary search)
        /// </summary>
        /// <param name="mapDataSeries"></param>
        /// <returns></returns>
        private int GetStartIndex(XyDataSeries<DateTime, double> mapDataSeries)
        {
            //binary search 
            int l = 0;
            // Binary search for the first slot whose year is 2000 or later; it relies on every
            // template slot lying before the real data. Example: two template slots followed by
            // two real ones gives 2. With no real slot it returns Count-1, which is -1 for an
            // empty series.
            int r = mapDataSeries.Count - 1;
            while (l <= r)
            {
                var m = (l + r) / 2;

                if (mapDataSeries.XValues[m].Year < 2000)
                {
                    l = m + 1;
                }
                else
                {
                    r = m - 1;
                }
            }
            for (int i = l; i < mapDataSeries.Count; i++)
            {
                if (mapDataSeries.XValues[i].Year >= 2000)
                {
                    return i;
                }
            }

            return mapDataSeries.Count - 1;
        }

        public DateTime GetStartTime()
        {
            // Returns the earliest first real time across all series, with 1980 as the boundary.
            // It stays the default DateTime when no series has a real point.
            DateTime result = new DateTime();
            try
            {
                foreach (var item in m_mapDataSeriesByName.Values)
                {
                    int l = 0;
                    int r = item.Count - 1;

                    while (l <= r)
                    {
                        var m = (l + r) / 2;
                        var daTemp = item.XValues[m];

                        if (daTemp.Year < 1980)
                        {
                            l = m + 1;
                        }
                        else
                        {
                            r = m - 1;
                        }
                    }
                    for (int i = l; i < item.Count; i++)
                    {
                        var daTemp = item.XValues[i];
                        if (daTemp.Year >= 1980)
                        {
                            // Keeps the smaller of the running result and this series' first real
                            // time.
                            if ((result != new DateTime() && item.XValues[i] >= result))//result will not change to smaller time 
                            {
                                break;
                            }
                            else
                            {
                                result = item.XValues[i];
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
            return result;
        }

        private double CalculateMode(string strName, double dValue, ChartMode mode)
        {
            double dTemp = double.NaN;
            // None passes the value through. Percentage and Changed need a datum; without one, or
            // with a NaN datum, the result is NaN.
            if (mode == ChartMode.None)
            {
                dTemp = dValue;
            }
            else
            {
                if (m_mapDatumValueByName.ContainsKey(strName) && !double.IsNaN(m_mapDatumValueByName[strName]))
                {
                    switch (mode)
                    {
                        case ChartMode.Percentage:
                            // Example: datum 100 and value 103 give (103/100-1)*100 = 3. Datum -50
                            // and value -40 give (1-0.8)*100 = 20. A datum close to 0 or 1 leaves
                            // the result NaN.
                            if (!m_mapDatumValueByName[strName].AlmostEqual(0) && !m_mapDatumValueByName[strName].AlmostEqual(1))//if almost equal might end up with random value
                            {
                                if (m_mapDatumValueByName[strName] > 0)
                                {
                                    dTemp = (dValue / m_mapDatumValueByName[strName] - 1) * 100;
                                }
                                else
                                {
                                    dTemp = (1 - dValue / m_mapDatumValueByName[strName]) * 100;
                                }
                                dTemp = Math.Round(dTemp, 2, MidpointRounding.AwayFromZero);
                            }
                            break;
                        case ChartMode.Changed:
                            // Changed is the plain difference; for example, 103 - 100 = 3.
                            dTemp = dValue - m_mapDatumValueByName[strName];
                            break;
                    }
                }
            }
            return dTemp;
        }
        internal void OnChartMouseMove()
        {
            try
            {
                // The hover flag is set first so that live ticks do not overwrite the cursor
                // readout.
                m_bIsMouseHover = true;
                for (int i = 0; i < LineStatusItem.Count; i++)
                {
                    if (LineStatusItem[i].IsLineVisible)
                    {
                        bool bIsFound = false;
                        var strName = LineStatusItem[i].Name;
                        var mapDataSeries = m_mapDataSeriesByName[strName];
                        ChartMode mode = m_mapChartModeByAxisId[m_mapRenderableSeriesByName[strName].YAxisId];
                        // In fixed-days mode the end is the latest real time, because padding
                        // follows it; otherwise the end is the last x value.
                        if (!MainViewModel.IsFixedDays || !m_mapLatestValidTimeByName.TryGetValue(strName, out DateTime daEndTime))
                        {
                            daEndTime = (DateTime)mapDataSeries.XMax;
                        }

                        for (int j = 0; j < SeriesData.SeriesInfo.Count; j++)
                        {
                            lock (mapDataSeries.SyncRoot)
                            {
                                // SeriesData carries the cursor readout, which is used only while
                                // the cursor is at or before the line's end.
                                if (SeriesData.SeriesInfo[j].SeriesName == strName && MainViewModel.XAxisLabelProvider.CursorTime <= daEndTime)
                                {
                                    LineStatusItem[i].Value = ConvertValueToString(SeriesData.SeriesInfo[j].Value, mode);
                                    bIsFound = true;
                                    break;
                                }
                            }
                        }
                        if (!bIsFound)
                        {
                            lock (mapDataSeries.SyncRoot)
                            {
                                // Past the end, the legend shows the latest real value and the
                                // hover flag is cleared so live ticks update the legend again. A
                                // NaN value switches to mode None so it shows without %.
                                if (MainViewModel.XAxisLabelProvider.CursorTime >= daEndTime)
                                {
                                    var dValue = GetLatestValidYValue(strName);
                                    if (double.IsNaN(dValue))
                                    {
                                        mode = ChartMode.None;
                                    }
                                    LineStatusItem[i].Value = ConvertValueToString(dValue, mode);
                                    m_bIsMouseHover = false;
                                }
                                else
                                {
                                    LineStatusItem[i].Value = ConvertValueToString(double.NaN, ChartMode.None);
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }

        internal void OnChartMouseLeave()
        {
            try
            {
                // Restores every legend entry to its latest real value, then clears the hover
                // flag.
                for (int i = 0; i < LineStatusItem.Count; i++)
                {
                    string strName = LineStatusItem[i].Name;
                    if (m_mapDataSeriesByName.ContainsKey(strName))
                    {
                        lock (m_mapDataSeriesByName[strName].SyncRoot)
                        {
                            var dValue = GetLatestValidYValue(strName);
                            ChartMode mode = m_mapChartModeByAxisId[m_mapRenderableSeriesByName[strName].YAxisId];
                            if (double.IsNaN(dValue))
                            {
                                mode = ChartMode.None;
                            }
                            LineStatusItem[i].Value = ConvertValueToString(dValue, mode);
                        }
                    }
                }
                m_bIsMouseHover = false;
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }

        internal double GetLatestValidYValue(string strName)
        {
            // Returns the y value of the newest real point. In fixed-days mode with padding it
            // takes the last x value not in the padding list; otherwise it uses the series' latest
            // y. Unknown names and empty series give NaN.
            if (m_mapDataSeriesByName.TryGetValue(strName, out XyDataSeries<DateTime, double> objSeries))
            {
                lock (objSeries.SyncRoot)
                {
                    if (objSeries.Count == 0)
                    {
                        return double.NaN;
                    }

                    double dValue = double.NaN;

                    if (MainViewModel.IsFixedDays && m_mapFilledTardingTimesByName.TryGetValue(strName, out List<DateTime> arrFilledTimes))
                    {
                        var daEndTime = objSeries.XValues.Last(i => !arrFilledTimes.Contains(i));
                        var iIndex = objSeries.FindIndex(daEndTime, SciChart.Charting.Common.Extensions.SearchMode.Exact);
                        dValue = objSeries.YValues[iIndex];
                    }
                    else
                    {
                        dValue = (double)objSeries.LatestYValue;
                    }

                    return dValue;
                }
            }
            else
            {
                return double.NaN;
            }
        }


        internal void GetMaxLineTime(out SortedSet<DateTime> arrMaxTime, out int iValidCount)
        {
            // Finds the series with the most real points and returns all of its x values,
            // templates included, along with that real count. With no series, the set is null and
            // the count 0.
            iValidCount = 0;
            if (m_mapDataSeriesByName == null || m_mapDataSeriesByName.Count == 0 || m_mapDataSeriesByName.Values.Count == 0)
            {
                arrMaxTime = null;
                return;
            }

            arrMaxTime = new SortedSet<DateTime>();

            try
            {
                XyDataSeries<DateTime, double> objSeries = m_mapDataSeriesByName.Values.First();


                foreach (var item in m_mapDataSeriesByName.Values)
                {
                    lock (item.SyncRoot)
                    {
                        int iStart = GetStartIndex(item);
                        var iCount = item.Count - iStart;
                        if (iValidCount < iCount)
                        {
                            iValidCount = iCount;
                            objSeries = item;
                        }
                    }
                }
                lock (objSeries.SyncRoot)
                {
                    arrMaxTime = new SortedSet<DateTime>(objSeries.XValues);
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }

        internal void FitChartTime(SortedSet<DateTime> arrTime)
        {
            try
            {
                // Aligns every series to the shared x list from GetMaxLineTime, so all lines in
                // the pane have the same slots.
                if (m_mapDataSeriesByName.Count == 0)
                {
                    return;
                }

                //檢查是否目前線上是否存在其他數據, 不存在補成filled blank space
                foreach (var item in m_mapDataSeriesByName)
                {
                    var strName = item.Key;
                    // Hidden lines are skipped, except the one in the first legend position.
                    if (m_mapLineStatusByName.ContainsKey(strName) && LineStatusItem.First().Name != m_mapLineStatusByName[strName].Name && !m_mapLineStatusByName[strName].IsLineVisible)
                    {
                        continue;
                    }
                    XyDataSeries<DateTime, double> objSeries = item.Value;

                    // This is the real part of the shared axis. If it is empty, the whole method
                    // stops, not just this line.
                    List<DateTime> arrTemp = arrTime.Where(i => i.Year >= 2000).ToList();

                    if (arrTemp.Count == 0)
                    {
                        return;
                    }

                    lock (objSeries.SyncRoot)
                    {
                        int iStart = GetStartIndex(objSeries);
                        IDataSeries<DateTime, double> mapDataBak;
                        // A series is rebuilt only when it has fewer real points than the shared
                        // axis or a different total length.
                        if (arrTemp.Count > (objSeries.Count - iStart) || objSeries.Count != arrTime.Count)
                        {

                            mapDataBak = objSeries.Clone();

                            var mapInsertData = new ConcurrentDictionary<DateTime, double>();

                            // The rebuilt series starts as NaN at every shared time and then takes
                            // this series' real values. Its own template slots give way to the
                            // shared ones.
                            Parallel.ForEach(arrTime, (i) =>
                            {
                                mapInsertData[i] = double.NaN;
                            });

                            Parallel.For(0, mapDataBak.XValues.Count, (i) =>
                            {
                                if (mapDataBak.XValues[i].Year >= 2000)
                                {
                                    mapInsertData[mapDataBak.XValues[i]] = mapDataBak.YValues[i];
                                }
                            });

                            var mapDataTemp = new SortedDictionary<DateTime, double>(mapInsertData);

                            // Gaps in the real part are forward filled from the previous shared
                            // slot; for example, 5, NaN, NaN, 7 becomes 5, 5, 5, 7. In fixed-days
                            // mode only lines with padding are filled, and padded times stay NaN.
                            for (int i = 1; i < arrTemp.Count; i++)
                            {
                                var daKey = arrTemp[i];
                                if (double.IsNaN(mapDataTemp[daKey]))
                                {
                                    if (!MainViewModel.IsFixedDays || (MainViewModel.IsFixedDays && m_mapFilledTardingTimesByName.TryGetValue(strName, out List<DateTime> arrFilledTime) && arrFilledTime.Count > 0 && !arrFilledTime.Contains(daKey)))
                                    {
                                        mapDataTemp[daKey] = mapDataTemp[arrTemp[i - 1]];
                                    }
                                }
                            }

                            objSeries.Clear();

                            objSeries.Append(mapDataTemp.Keys, mapDataTemp.Values);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }





        /// <summary>
        /// do synch when display intervals change
        /// </summary>
        /// <param name="iInterval"></param>
        /// <param name="enumType"></param>
        internal void SetDisplayInterval(int iInterval, IntervalType enumType)
        {
            try
            {
                // The status snapshot is taken before the change. On any interval change, every
                // series is rebuilt from source, and every status that is not Complete goes back
                // to None so missing history can be requested again.
                var arrKeys = m_mapDataSeriesByName.Keys.ToList();

                var datum = m_mapDataStatus.ToList();
                if ((m_iInterval != iInterval) || (m_enumIntervalType != enumType))
                {
                    m_iInterval = iInterval;
                    m_enumIntervalType = enumType;
                    for (int i = 0; i < arrKeys.Count; i++)
                    {
                        RestoreSourceData(arrKeys[i]);
                    }

                    for (int i = 0; i < datum.Count; i++)
                    {
                        if (datum[i].Value != DataStatus.Complete)
                        {
                            m_mapDataStatus[datum[i].Key] = DataStatus.None;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }

        internal int GetMaxSeriesCount()//get total array size
        {
            // Returns the total length of the visible series with the most real points. The first
            // series is considered even when hidden, and ties go to the later series.
            int iMaxCount = 0;
            int iMaxValidCount = 0;

            try
            {

                foreach (var item in m_mapDataSeriesByName)
                {
                    XyDataSeries<DateTime, double> mapDataSeries = item.Value;
                    if (iMaxCount == 0 || (m_mapLineStatusByName.ContainsKey(item.Key) && m_mapLineStatusByName[item.Key].IsLineVisible))
                    {
                        lock (mapDataSeries.SyncRoot)
                        {
                            int iTemp = mapDataSeries.XValues.Count(i => i.Year >= 2000);
                            if (iMaxValidCount <= iTemp)
                            {
                                iMaxCount = item.Value.Count;
                                iMaxValidCount = iTemp;
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
            return iMaxCount;
        }

        internal int GetIndexByTime(DateTime daTime)
        {
            // Returns the smallest index, across all series, at which the time falls when rounding
            // up, or -1 when no series gives a non-negative index.
            var index = int.MaxValue; //set Index to a large enough number

            try
            {
                foreach (var item in m_mapDataSeriesByName.Values)
                {
                    var daIndex = item.FindIndex(daTime, SciChart.Charting.Common.Extensions.SearchMode.RoundUp);
                    if (daIndex >= 0 && daIndex < index)
                    {
                        index = daIndex;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
            if (index != int.MaxValue)
            {
                return index;
            }
            return -1;
        }

        /// <summary>
        /// Main Restore the Data Series 
        /// </summary>
        /// <param name="strName"></param>
        private void RestoreSourceData(string strName)
        {
            try
            {
                lock (m_objLockSourceData)
                {

                    // Rebuilds one displayed series: it lays down the shown interval's template,
                    // overwrites its tail with the transformed source data, and finally redraws
                    // the newest point.
                    string strKey = $"{strName}-{m_enumIntervalType}";

                    // The mode is read before the existence check, so the name must already have a
                    // renderable series.
                    ChartMode mode = m_mapChartModeByAxisId[m_mapRenderableSeriesByName[strName].YAxisId];

                    if (!m_mapDataSeriesByName.ContainsKey(strName) || !m_mapSourceData.ContainsKey(strKey))
                    {
                        return;
                    }

                    List<KeyValuePair<DateTime, double>> arrSourceData = m_mapSourceData[strKey].ToList();

                    XyDataSeries<DateTime, double> mapDataSeries = m_mapDataSeriesByName[strName];

                    lock (mapDataSeries.SyncRoot)
                    {

                        mapDataSeries.Clear();
                        // Second views use the template for the exact interval. Minute views
                        // filter the one-minute template to minutes divisible by the interval; for
                        // example, 5 keeps :00, :05, :10 and so on.
                        if (m_enumIntervalType == IntervalType.Second)
                        {
                            mapDataSeries.Append(MapBlankData[$"{m_iInterval}-{m_enumIntervalType}"].Keys, MapBlankData[$"{m_iInterval}-{m_enumIntervalType}"].Values);
                        }
                        else
                        {
                            var dummy = MapBlankData[$"{m_enumIntervalType}"].Where(i => i.Key.Minute % (m_iInterval == 0 ? 1 : m_iInterval) == 0).Select(i => i);
                            mapDataSeries.Append(dummy.Select(i => i.Key), dummy.Select(i => i.Value));
                        }


                        if (arrSourceData.Count != 0)
                        {
                            SortedDictionary<DateTime, double> mapDataTemp = new SortedDictionary<DateTime, double>();

                            var objEndData = arrSourceData.Last();

                            // The template is cut at the slot whose time of day matches the bucket
                            // of the newest source point.
                            var daEndTime = AdjustPeriodTime(arrSourceData.Last().Key, m_enumIntervalType, m_iInterval);

                            for (int i = mapDataSeries.Count - 1; i >= 0; i--)//remove inappropriate(blank) data
                            {
                                if (mapDataSeries.XValues[i].ToString("HH:mm:ss") == daEndTime.ToString("HH:mm:ss"))
                                {
                                    mapDataSeries.RemoveRange(i, mapDataSeries.Count - i - 1);
                                    break;
                                }
                            }


                            for (int i = 0; i < arrSourceData.Count; i++)
                            {
                                DateTime time = AdjustPeriodTime(arrSourceData[i].Key, m_enumIntervalType, m_iInterval);
                                mapDataTemp[time] = CalculateMode(strName, arrSourceData[i].Value, mode);
                            }


                            // The transformed data replaces the same number of slots at the end of
                            // the trimmed template. Example: 1,000 slots and 300 buckets give an
                            // offset of 700, so slots 700 to 999 are replaced. More buckets than
                            // slots gives a negative offset, and the oldest buckets are skipped.
                            var iOffset = mapDataSeries.Count - mapDataTemp.Count;

                            if (iOffset < 0)
                            {
                                mapDataSeries.Clear();
                                mapDataSeries.Append(mapDataTemp.Keys.Skip(-iOffset), mapDataTemp.Values.Skip(-iOffset));
                            }
                            else
                            {
                                mapDataSeries.RemoveRange(iOffset, mapDataTemp.Count);
                                mapDataSeries.Append(mapDataTemp.Keys, mapDataTemp.Values);
                            }

                            // Draw with bIsRealTime false sends the newest raw value through the
                            // normal append or update path and refreshes the marker and legend.
                            Draw(strName, objEndData.Key, objEndData.Value, true, false);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// create blank space for Map 1 MAP
        /// </summary>
        private void CreateBlankSpace()
        {
            try
            {
                // The night-trading flag is reset here, and the builders may set it again. Both
                // results are merged into MapBlankData, which RestoreSourceData reads.
                m_bIsNightTrading = false;
                MapBlankData.Clear();

                var minData = CreateBlankSpaceForMinute();
                var secData = CreateBlankSpaceForSecond();

                foreach (var item in minData)
                {
                    MapBlankData[item.Key] = item.Value;
                }
                foreach (var item in secData)
                {
                    MapBlankData[item.Key] = item.Value;
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 填入分鐘的空白時間
        /// </summary>
        private Dictionary<string, SortedDictionary<DateTime, double>> CreateBlankSpaceForMinute()
        {
            ConcurrentDictionary<DateTime, double> conMapData = new ConcurrentDictionary<DateTime, double>();
            Dictionary<string, SortedDictionary<DateTime, double>> result = new Dictionary<string, SortedDictionary<DateTime, double>>();

            try
            {

                // Template days are counted backwards from a fixed day in 1979, so every template
                // slot has a year below 2000 and sorts before real data.
                DateTime daTemp = new DateTime(1979, 12, 31);
                for (int j = m_iMaxDaysForMinute, i = 0; i < j; i++)
                {
                    DateTime daNext = new DateTime();
                    // Sessions are walked from last to first. A session that opens later than the
                    // tracked time marks night trading, and the flag then stays set for the rest
                    // of the build.
                    for (int k = m_arrTradingTimeInfo.Count - 1; k >= 0; k--)
                    {
                        DateTime daOpenTime = new DateTime(daTemp.Year, daTemp.Month, daTemp.Day, m_arrTradingTimeInfo[k].OpenTime.Hours, m_arrTradingTimeInfo[k].OpenTime.Minutes, m_arrTradingTimeInfo[k].OpenTime.Seconds);
                        DateTime daCloseTime = new DateTime(daTemp.Year, daTemp.Month, daTemp.Day, m_arrTradingTimeInfo[k].CloseTime.Hours, m_arrTradingTimeInfo[k].CloseTime.Minutes, m_arrTradingTimeInfo[k].CloseTime.Seconds);

                        if (k == m_arrTradingTimeInfo.Count - 1)
                        {
                            daNext = daOpenTime;
                        }
                        else
                        {
                            if (daOpenTime > daNext)
                            {
                                m_bIsNightTrading = true;
                            }
                            else
                            {
                                daNext = daCloseTime;
                            }
                        }
                        if (m_bIsNightTrading)
                        {

                            // With night trading the open moves back one day. The close moves back
                            // too when its hour is not earlier than the open's, so a session that
                            // runs past midnight keeps its close after its open.
                            daOpenTime = daOpenTime.AddDays(-1);
                            if (daCloseTime.Hour >= daOpenTime.Hour)
                            {
                                daCloseTime = daCloseTime.AddDays(-1);
                            }

                        }

                        daOpenTime = daOpenTime.AddSeconds(1);

                        // Every second from one second after the open through the close is
                        // bucketed; for example, 09:00:00 to 09:02:00 gives 120 seconds, 09:00:01
                        // to 09:02:00. Parallel.For writes into a ConcurrentDictionary, and the
                        // sorted copy made afterwards restores time order.
                        var iPeriod = (int)(daCloseTime - daOpenTime).TotalSeconds + 1;

                        Parallel.For(0, iPeriod, (index) =>
                        {
                            DateTime daTempTime = daOpenTime.AddSeconds(index);

                            daTempTime = AdjustPeriodTime(daTempTime, IntervalType.Minute, 1, true);

                            conMapData[daTempTime] = double.NaN;
                        });

                    }


                    daTemp = daTemp.AddDays(-1);
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
            result[$"{IntervalType.Minute}"] = new SortedDictionary<DateTime, double>(conMapData);

            return result;
        }



        /// <summary>
        /// 填入秒的空白時間
        /// </summary>
        private Dictionary<string, SortedDictionary<DateTime, double>> CreateBlankSpaceForSecond()
        {
            // Walks the sessions the same way as the minute builder, but buckets each second into
            // four templates at once, for 1, 5, 15 and 30-second intervals.
            ConcurrentDictionary<DateTime, double> conMapData_1Sec = new ConcurrentDictionary<DateTime, double>();
            ConcurrentDictionary<DateTime, double> conMapData_5Sec = new ConcurrentDictionary<DateTime, double>();
            ConcurrentDictionary<DateTime, double> conMapData_15Sec = new ConcurrentDictionary<DateTime, double>();
            ConcurrentDictionary<DateTime, double> conMapData_30Sec = new ConcurrentDictionary<DateTime, double>();

            Dictionary<string, SortedDictionary<DateTime, double>> result = new Dictionary<string, SortedDictionary<DateTime, double>>();

            try
            {


                DateTime daTemp = new DateTime(1979, 12, 31);

                for (int j = m_iMaxDaysForSecond, i = 0; i < j; i++)
                {
                    DateTime daNext = new DateTime();
                    for (int k = m_arrTradingTimeInfo.Count - 1; k >= 0; k--)
                    {
                        DateTime daOpenTime = new DateTime(daTemp.Year, daTemp.Month, daTemp.Day, m_arrTradingTimeInfo[k].OpenTime.Hours, m_arrTradingTimeInfo[k].OpenTime.Minutes, m_arrTradingTimeInfo[k].OpenTime.Seconds);
                        DateTime daCloseTime = new DateTime(daTemp.Year, daTemp.Month, daTemp.Day, m_arrTradingTimeInfo[k].CloseTime.Hours, m_arrTradingTimeInfo[k].CloseTime.Minutes, m_arrTradingTimeInfo[k].CloseTime.Seconds);

                        if (k == m_arrTradingTimeInfo.Count - 1)
                        {
                            daNext = daOpenTime;
                        }
                        else
                        {
                            if (daOpenTime > daNext)
                            {
                                m_bIsNightTrading = true;
                            }
                            else
                            {
                                daNext = daCloseTime;
                            }
                        }
                        if (m_bIsNightTrading)
                        {

                            daOpenTime = daOpenTime.AddDays(-1);
                            if (daCloseTime.Hour >= daOpenTime.Hour)
                            {
                                daCloseTime = daCloseTime.AddDays(-1);
                            }

                        }

                        daOpenTime = daOpenTime.AddSeconds(1);

                        var iPeriod = (int)(daCloseTime - daOpenTime).TotalSeconds + 1;

                        Parallel.For(0, iPeriod, (index) =>
                        {
                            DateTime daRawTime = daOpenTime.AddSeconds(index);

                            DateTime daTempTime = AdjustPeriodTime(daRawTime, IntervalType.Second, 1);
                            conMapData_1Sec[daTempTime] = double.NaN;

                            // Example: the session 09:00:00 to 09:02:00 yields 120 one-second
                            // slots and 24 five-second slots, 09:00:05 to 09:02:00, because
                            // 09:00:01 rounds up to 09:00:05.
                            daTempTime = AdjustPeriodTime(daRawTime, IntervalType.Second, 5);
                            conMapData_5Sec[daTempTime] = double.NaN;

                            daTempTime = AdjustPeriodTime(daRawTime, IntervalType.Second, 15);
                            conMapData_15Sec[daTempTime] = double.NaN;

                            daTempTime = AdjustPeriodTime(daRawTime, IntervalType.Second, 30);
                            conMapData_30Sec[daTempTime] = double.NaN;
                        });

                    }


                    daTemp = daTemp.AddDays(-1);
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }

            // These keys must match the interval-based lookup in RestoreSourceData.
            result[$"{1}-{IntervalType.Second}"] = new SortedDictionary<DateTime, double>(conMapData_1Sec);
            result[$"{5}-{IntervalType.Second}"] = new SortedDictionary<DateTime, double>(conMapData_5Sec);
            result[$"{15}-{IntervalType.Second}"] = new SortedDictionary<DateTime, double>(conMapData_15Sec);
            result[$"{30}-{IntervalType.Second}"] = new SortedDictionary<DateTime, double>(conMapData_30Sec);
            return result;
        }

        internal void SetMode(ChartMode enumMode)
        {
            try
            {
                // Applies one mode to both axes through the helpers below. The helpers write the
                // model directly, so the property setters' rebuild and their ResetChartMode call
                // do not run.
                UpdatePrimaryAxisChartModeFromMainModel(enumMode);

                UpdateSecondaryAxisChartModeFromMainModel(enumMode);

                (PrimaryYAxisLabelProvider as YAxisLabelProvider).IsPercentMode = enumMode == ChartMode.Percentage;
                (SecondaryYAxisLabelProvider as YAxisLabelProvider).IsPercentMode = enumMode == ChartMode.Percentage;

                // Returning to None drops all datums and padding, rebuilds every line from raw
                // values, pads the lines again and re-aligns the chart through the parent.
                if (enumMode == ChartMode.None)
                {
                    m_mapDatumValueByName.Clear();
                    m_mapFilledTardingTimesByName.Clear();
                    RefreshLine();

                    //recalculate every series's "filled today trading time blank space"
                    FillAllSeriesTodayTradingTimes();
                    MainViewModel.FitChartTime();
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }

        private void UpdatePrimaryAxisChartModeFromMainModel(ChartMode mode)
        {
            // Does nothing when the axis already has this mode. Otherwise it updates the mode map,
            // label provider and model, notifies bindings, has the parent redraw this chart's
            // lines and refreshes the displayed values.
            if (m_objModel.PrimaryAxisChartMode == mode)
            {
                return;
            }
            m_mapChartModeByAxisId[IdProvider.PRIMARY_AXIS_ID] = mode;
            (PrimaryYAxisLabelProvider as YAxisLabelProvider).IsPercentMode = mode == ChartMode.Percentage;
            m_objModel.PrimaryAxisChartMode = mode;
            RaisePropertyChanged(nameof(PrimaryAxisChartMode));
            MainViewModel.UpdateLineByTargetChart(this);
            UpdateAllSeriesDisplayValue();
        }

        private void UpdateSecondaryAxisChartModeFromMainModel(ChartMode mode)
        {
            // Mirrors the primary helper for the secondary axis.
            if (m_objModel.SecondaryAxisChartMode == mode)
            {
                return;
            }
            m_mapChartModeByAxisId[IdProvider.SECONDARY_AXIS_ID] = mode;
            (SecondaryYAxisLabelProvider as YAxisLabelProvider).IsPercentMode = mode == ChartMode.Percentage;
            m_objModel.SecondaryAxisChartMode = mode;
            RaisePropertyChanged(nameof(SecondaryAxisChartMode));
            MainViewModel.UpdateLineByTargetChart(this);
            UpdateAllSeriesDisplayValue();
        }

        internal int GetStartIndexByDays(int iDay)
        {
            // Picks the longest series, then steps back iDay times, each time to the previous slot
            // whose time of day equals the opening time for the shown interval. Example: iDay 2
            // returns the index of the second-last opening slot. It returns 0 when there is no
            // series, no opening time or an exception.
            if (m_mapDataSeriesByName.Count == 0)
            {
                return 0;
            }

            try
            {
                KeyValuePair<string, XyDataSeries<DateTime, double>> dummy = m_mapDataSeriesByName.First();

                XyDataSeries<DateTime, double> objSeries = dummy.Value;

                foreach (var item in m_mapDataSeriesByName.Values)
                {
                    if (objSeries == null || item.Count > objSeries.Count)
                    {
                        objSeries = item;
                    }
                }

                if (objSeries == null || objSeries.Count == 0)
                {
                    return 0;
                }

                if (!GlobalFunction.GetOpenTime(m_arrTradingTimeInfo, m_enumIntervalType, m_iInterval, out Time daOpenTime))
                {
                    return 0;
                }

                lock (objSeries.SyncRoot)
                {
                    int iReal = objSeries.Count;
                    for (int i = 0; i < iDay; i++)
                    {
                        for (int j = iReal - 1; j >= 0; j--)
                        {
                            DateTime daTime = objSeries.XValues[j];
                            if (daTime.Hour == daOpenTime.Hours && daTime.Minute == daOpenTime.Minutes && daTime.Second == daOpenTime.Seconds)
                            {
                                iReal = j;
                                break;
                            }
                        }
                    }

                    if (iReal < 0)
                    {
                        iReal = 0;
                    }
                    return iReal;
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
            return 0;
        }

        internal void UpdateLine(int iRangeStart, int iRangeEnd, bool bIsFixedDaysMode)
        {
            try
            {

                // In fixed-days mode the range starts one slot earlier, clamped at 0.
                if (bIsFixedDaysMode)
                {
                    iRangeStart--;
                }

                if (iRangeStart < 0)
                {
                    iRangeStart = 0;
                }

                lock (m_objLockSourceData)
                {
                    var arrKeys = m_mapDataSeriesByName.Keys.ToList();
                    foreach (var strName in arrKeys)
                    {
                        ChartMode mode = m_mapChartModeByAxisId[m_mapRenderableSeriesByName[strName].YAxisId];
                        // Only series on axes in Percentage or Changed mode are rebuilt here; None
                        // needs no datum.
                        if (mode != ChartMode.None)
                        {
                            string strKey = $"{strName}-{m_enumIntervalType}";
                            if (m_mapSourceData.ContainsKey(strKey))
                            {
                                List<KeyValuePair<DateTime, double>> arrSourceData = m_mapSourceData[strKey].ToList();
                                XyDataSeries<DateTime, double> mapDataSeries = m_mapDataSeriesByName[strName];
                                if (arrSourceData.Count != 0)
                                {
                                    //start date and end date
                                    lock (mapDataSeries.SyncRoot)
                                    {
                                        // The range end is clamped to the last index of this
                                        // series.
                                        if (mapDataSeries.Count > iRangeStart)
                                        {
                                            if (mapDataSeries.Count <= iRangeEnd)
                                            {
                                                iRangeEnd = mapDataSeries.Count - 1;
                                            }

                                            DateTime daStartTime;
                                            DateTime daEndTime;

                                            int iSourceStartIndex = -1;
                                            int iSourceEndIndex = -1;
                                            int iBlankStartIndex = -1;

                                            daStartTime = mapDataSeries.XValues[iRangeStart];
                                            daEndTime = mapDataSeries.XValues[iRangeEnd];

                                            // A range made up only of template slots has no data
                                            // on which to base a datum.
                                            if (daStartTime.Year < 2000 && daEndTime.Year < 2000)
                                            {
                                                continue;
                                            }

                                            // Searches the source from newest to oldest for the
                                            // buckets that equal the range's first and last x
                                            // values.
                                            for (int i = arrSourceData.Count - 1; i >= 0; i--)
                                            {
                                                DateTime daNowTime = AdjustPeriodTime(arrSourceData[i].Key, m_enumIntervalType, m_iInterval);
                                                if (daNowTime == daStartTime)
                                                {
                                                    iSourceStartIndex = i;
                                                }
                                                if (daNowTime == daEndTime)
                                                {
                                                    iSourceEndIndex = i;
                                                }

                                                if (iSourceStartIndex != -1 && iSourceEndIndex != -1)
                                                {
                                                    break;
                                                }
                                            }

                                            if (iSourceStartIndex == -1 && iSourceEndIndex == -1)
                                            {
                                                continue;
                                            }

                                            // When the range starts before all source data, the
                                            // datum comes from the oldest source point. The
                                            // rebuild then starts at that point's slot in the
                                            // series, or at the last slot if no slot matches.
                                            if (iSourceStartIndex == -1)
                                            {
                                                iSourceStartIndex = 0;
                                                if (arrSourceData.Count != 0)
                                                {
                                                    for (int i = 0; i < mapDataSeries.Count; i++)
                                                    {
                                                        if (mapDataSeries.XValues[i] == AdjustPeriodTime(arrSourceData[0].Key, m_enumIntervalType, m_iInterval))
                                                        {
                                                            iBlankStartIndex = i;
                                                        }
                                                    }
                                                }
                                                if (iBlankStartIndex == -1)
                                                {
                                                    iBlankStartIndex = mapDataSeries.Count - 1;
                                                }
                                            }
                                            else
                                            {
                                                iBlankStartIndex = iRangeStart;
                                            }
                                            if (iSourceEndIndex == -1)
                                            {
                                                iSourceEndIndex = arrSourceData.Count - 1;
                                            }

                                            // A NaN starting value takes the first later non-NaN
                                            // value whose minute, or second, equals the interval
                                            // number. When there is none, the default pair gives a
                                            // datum of 0.
                                            if (double.IsNaN(arrSourceData[iSourceStartIndex].Value))
                                            {
                                                if (m_enumIntervalType == IntervalType.Minute)
                                                {
                                                    m_mapDatumValueByName[strName] = arrSourceData.Skip(iSourceStartIndex).Where((i) => i.Key.Minute == m_iInterval && !double.IsNaN(i.Value)).Select((i) => i).FirstOrDefault().Value;
                                                }
                                                else
                                                {
                                                    m_mapDatumValueByName[strName] = arrSourceData.Skip(iSourceStartIndex).Where((i) => i.Key.Second == m_iInterval && !double.IsNaN(i.Value)).Select((i) => i).FirstOrDefault().Value;
                                                }
                                            }
                                            else
                                            {
                                                m_mapDatumValueByName[strName] = arrSourceData[iSourceStartIndex].Value;
                                            }


                                            SortedDictionary<DateTime, double> mapDataTemp = new SortedDictionary<DateTime, double>();

                                            // The tail of the series from iBlankStartIndex is
                                            // copied and then overwritten with transformed source
                                            // values from the range start through the range end.
                                            mapDataTemp = new SortedDictionary<DateTime, double>(mapDataSeries.XValues.Skip(iBlankStartIndex).Zip(mapDataSeries.YValues.Skip(iBlankStartIndex), (k, v) => new { k, v }).ToDictionary(item => item.k, item => item.v));


                                            for (int i = iSourceStartIndex; i < arrSourceData.Count && i <= iSourceEndIndex; i++)
                                            {
                                                DateTime daTime = AdjustPeriodTime(arrSourceData[i].Key, m_enumIntervalType, m_iInterval);
                                                double dValue = CalculateMode(strName, arrSourceData[i].Value, mode);
                                                mapDataTemp[daTime] = dValue;
                                            }

                                            // Outside fixed-days mode, a NaN is placed at the
                                            // nearest earlier source time not already present, and
                                            // the rebuild start moves back by one, giving a break
                                            // before the visible range.
                                            if (!bIsFixedDaysMode)
                                            {
                                                if (iSourceStartIndex > 0)
                                                {
                                                    DateTime daNowTime = AdjustPeriodTime(arrSourceData[--iSourceStartIndex].Key, m_enumIntervalType, m_iInterval);
                                                    while (iSourceStartIndex > 0 && mapDataTemp.ContainsKey(daNowTime))
                                                    {
                                                        daNowTime = AdjustPeriodTime(arrSourceData[--iSourceStartIndex].Key, m_enumIntervalType, m_iInterval);
                                                    }
                                                    mapDataTemp[daNowTime] = double.NaN;
                                                    iBlankStartIndex--;
                                                }
                                            }

                                            // The slot right after the range end is set to NaN.
                                            if ((iRangeEnd + 1) < mapDataSeries.Count)
                                            {
                                                DateTime daNowTime = mapDataSeries.XValues[iRangeEnd + 1];
                                                mapDataTemp[daNowTime] = double.NaN;
                                            }

                                            // If the start has moved below 0, the series is
                                            // rebuilt without its oldest entries instead.
                                            if (iBlankStartIndex >= 0)
                                            {
                                                mapDataSeries.RemoveRange(iBlankStartIndex, mapDataSeries.XValues.Count - iBlankStartIndex);
                                                mapDataSeries.Append(mapDataTemp.Keys, mapDataTemp.Values);
                                            }
                                            else
                                            {
                                                mapDataSeries.Clear();
                                                mapDataSeries.Append(mapDataTemp.Keys.Skip(-iBlankStartIndex), mapDataTemp.Values.Skip(-iBlankStartIndex));
                                            }
                                            if (arrSourceData.Count > 1)
                                            {
                                                Draw(strName, arrSourceData.Last().Key, arrSourceData.Last().Value, true, false);
                                            }
                                        }
                                    }
                                }

                            }
                            else
                            {
                                m_objLog.WriteLog($"cannot find Datum. key:{strKey}, Datum:{iRangeStart}");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// when user click Mode button: Refresh line
        /// </summary>
        internal void RefreshLine()
        {
            try
            {
                // Rebuilds every series from its source data, using the current interval and
                // modes.
                foreach (var strName in m_mapDataSeriesByName.Keys)
                {
                    RestoreSourceData(strName);
                }

            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }


        /// <summary>
        /// request more data
        /// </summary>
        internal void ProcessInsufficientData(int iMinIndex)
        {
            try
            {
                lock (m_objLockSourceData)
                {
                    // Checks the slot at iMinIndex of each visible line; lines without a legend
                    // entry count as visible. A NaN value whose time is missing from the source
                    // raises NeedMoreData once and moves None to Querying. Querying keeps the pane
                    // loading, and Complete is left alone; IsLoading ends true if any line is
                    // still waiting.
                    bool needMoreData = false;
                    foreach (var strName in m_mapDataSeriesByName.Keys)
                    {
                        if (!m_mapLineStatusByName.ContainsKey(strName) || m_mapLineStatusByName[strName].IsLineVisible)//if line is visible
                        {
                            if (GetVauleByIndex(iMinIndex, strName, out KeyValuePair<DateTime, double> item))
                            {
                                if (double.IsNaN(item.Value))
                                {
                                    string strKey = $"{strName}-{m_enumIntervalType}";

                                    if (m_mapDataStatus.ContainsKey(strKey) && !m_mapSourceData[strKey].ContainsKey(item.Key))
                                    {
                                        switch (m_mapDataStatus[strKey])
                                        {
                                            case DataStatus.None:
                                                m_objLog.WriteLog("need more data. Title:" + Title + ", Name:" + strName);
                                                NeedMoreData?.Invoke(Title, strName, m_enumIntervalType);
                                                m_mapDataStatus[strKey] = DataStatus.Querying;
                                                needMoreData = true;
                                                break;
                                            case DataStatus.Querying:
                                                needMoreData = true;
                                                break;
                                        }

                                    }
                                }
                            }
                        }
                    }
                    IsLoading = needMoreData;
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
        }

        internal bool GetVauleByIndex(int iIndex, string strName, out KeyValuePair<DateTime, double> dValue)
        {
            dValue = new KeyValuePair<DateTime, double>();
            try
            {
                if (!m_mapDataSeriesByName.ContainsKey(strName))
                {
                    return false;
                }

                XyDataSeries<DateTime, double> mapDataSeries = m_mapDataSeriesByName[strName];
                lock (mapDataSeries.SyncRoot)
                {
                    if (mapDataSeries.XValues.Count > iIndex && mapDataSeries.YValues.Count > iIndex)
                    {
                        DateTime daTime = mapDataSeries.XValues[iIndex];
                        double value = mapDataSeries.YValues[iIndex];
                        dValue = new KeyValuePair<DateTime, double>(daTime, value);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog($"{ex}", true);
            }
            return false;
        }


        /// <summary>
        /// 標記資料已補齊並更新讀取狀態
        /// </summary>
        /// <param name="strName"></param>
        internal void RestoreComplete(string strName, IntervalType enumIntervalType)
        {
            string strKey = $"{strName}-{enumIntervalType}";
            bool b = false;
            // Marks this line and interval Complete. IsLoading stays true while any entry with the
            // same interval suffix is not Complete.
            m_mapDataStatus[strKey] = DataStatus.Complete;
            m_objLog.WriteLog(strKey);
            foreach (var item in m_mapDataStatus)
            {
                if (item.Key.Contains($"-{ enumIntervalType}"))
                {
                    if ((item.Value != DataStatus.Complete))
                    {
                        b = true;
                        break;
                    }
                }
            }
            IsLoading = b;
        }

        internal void UpdateTradingTimeInfo(List<TradingTimeInfo> arrTradingTimeInfo)
        {
            // Replacing the sessions resets the close time used by CheckIsCloseTime and rebuilds
            // all templates. Existing series keep their old layout until they are rebuilt.
            m_arrTradingTimeInfo = arrTradingTimeInfo;
            m_daCloseTime = m_arrTradingTimeInfo.Last().CloseTime;
            CreateBlankSpace();
        }

        internal void CacheYAxisMode()
        {
            // Saves both axis modes and sets them to None through the property setters, so each
            // axis is rebuilt from raw values. RestoreYAxisMode puts the saved modes back through
            // the same setters, which run their rebuild again.
            m_primaryChartModeBak = PrimaryAxisChartMode;
            m_secondaryChartModeBak = SecondaryAxisChartMode;
            PrimaryAxisChartMode = ChartMode.None;
            SecondaryAxisChartMode = ChartMode.None;
        }

        /// <summary>
        /// restore the ChartMode onto Secondary and Primary
        /// </summary>
        internal void RestoreYAxisMode()
        {
            PrimaryAxisChartMode = m_primaryChartModeBak;
            SecondaryAxisChartMode = m_secondaryChartModeBak;
        }
        /// <summary>
        /// determine the price is right time to replenish the blank space
        /// </summary>
        /// <param name="daTime"></param>
        /// <returns></returns>
        private bool CheckIsCloseTime(DateTime daTime)
        {
            // Compares only hour, minute and second, so a tick exactly at the close on any day
            // matches.
            return daTime.Hour == m_daCloseTime.Hours && daTime.Minute == m_daCloseTime.Minutes && daTime.Second == m_daCloseTime.Seconds;
        }
        #endregion methods
        #region Public Properties

        /// <summary>
        /// Each property below reads and writes m_objModel and raises PropertyChanged only on a
        /// real change. The double properties compare with AlmostEqual, so tiny differences are
        /// ignored.
        /// </summary>
        public double Height
        {
            get
            {
                return m_objModel.Height;
            }

            set
            {
                if (m_objModel.Height.AlmostEqual(value))
                {
                    return;
                }
                m_objModel.Height = value;
                RaisePropertyChanged(nameof(Height));
            }
        }

        public double OverviewHeight
        {
            get
            {
                return m_objModel.OverviewHeight;
            }

            set
            {
                if (m_objModel.OverviewHeight.AlmostEqual(value))
                {
                    return;
                }
                m_objModel.OverviewHeight = value;
                RaisePropertyChanged(nameof(OverviewHeight));
            }
        }

        public string Title
        {
            get
            {
                return m_objModel.ChartName;
            }

            set
            {
                if (m_objModel.ChartName == value)
                {
                    return;
                }
                m_objModel.ChartName = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public string SyncedSciChartKey
        {
            get
            {
                return m_objModel.SyncedSciChartKey;
            }
            set
            {
                if (m_objModel.SyncedSciChartKey == value)
                {
                    return;
                }
                m_objModel.SyncedSciChartKey = value;
                RaisePropertyChanged(nameof(SyncedSciChartKey));
            }
        }

        /// <summary>
        /// Set by ProcessInsufficientData and RestoreComplete.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return m_objModel.IsLoading;
            }
            set
            {
                if (m_objModel.IsLoading == value)
                {
                    return;
                }
                m_objModel.IsLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        public bool IsVisible
        {
            get
            {
                return m_objModel.IsVisible;
            }
            set
            {
                if (m_objModel.IsVisible == value)
                {
                    return;
                }
                m_objModel.IsVisible = value;
                RaisePropertyChanged(nameof(IsVisible));
            }
        }

        public bool IsShowXAxis
        {
            get
            {
                return m_objModel.IsShowXAxis;
            }
            set
            {
                if (m_objModel.IsShowXAxis == value)
                {
                    return;
                }
                m_objModel.IsShowXAxis = value;
                RaisePropertyChanged(nameof(IsShowXAxis));
            }
        }

        public bool IsShowAddNewLineButton
        {
            get
            {
                return m_objModel.IsShowAddNewLineButton;
            }
            set
            {
                if (m_objModel.IsShowAddNewLineButton == value)
                {
                    return;
                }
                m_objModel.IsShowAddNewLineButton = value;
                RaisePropertyChanged(nameof(IsShowAddNewLineButton));
            }
        }

        public bool IsShowDeleteChartButton
        {
            get
            {
                return m_objModel.IsShowDeleteChartButton;
            }
            set
            {
                if (m_objModel.IsShowDeleteChartButton == value)
                {
                    return;
                }
                m_objModel.IsShowDeleteChartButton = value;
                RaisePropertyChanged(nameof(IsShowDeleteChartButton));
            }
        }

        public bool IsShowPrimaryYAxis
        {
            get
            {
                return m_objModel.IsShowPrimaryYAxis;
            }
            set
            {
                if (m_objModel.IsShowPrimaryYAxis == value)
                {
                    return;
                }
                m_objModel.IsShowPrimaryYAxis = value;
                RaisePropertyChanged(nameof(IsShowPrimaryYAxis));
            }
        }

        public bool IsShowSecondaryYAxis
        {
            get
            {
                return m_objModel.IsShowSecondaryYAxis;
            }
            set
            {
                if (m_objModel.IsShowSecondaryYAxis == value)
                {
                    return;
                }
                m_objModel.IsShowSecondaryYAxis = value;
                RaisePropertyChanged(nameof(IsShowSecondaryYAxis));
            }
        }

        /// <summary>
        /// The parent timeline view, set in the constructor; many methods here call it directly
        /// while drawing and rebuilding.
        /// </summary>
        public TimelineChartView MainViewModel
        {
            get
            {
                return m_objModel.MainViewModel;
            }
            set
            {
                if (m_objModel.MainViewModel == value)
                {
                    return;
                }
                m_objModel.MainViewModel = value;
                RaisePropertyChanged(nameof(MainViewModel));
            }
        }

        public ObservableCollection<IRenderableSeriesViewModel> ChartSeries
        {
            get
            {
                return m_objModel.ChartSeries;
            }
            set
            {
                if (m_objModel.ChartSeries == value)
                {
                    return;
                }
                m_objModel.ChartSeries = value;
                RaisePropertyChanged(nameof(ChartSeries));
            }
        }

        public ObservableCollection<AxisMarkerAnnotationViewModel> Annotations
        {
            get
            {
                return m_objModel.Annotations;
            }
            set
            {
                if (m_objModel.Annotations == value)
                {
                    return;
                }
                m_objModel.Annotations = value;
                RaisePropertyChanged(nameof(Annotations));
            }
        }

        public ObservableCollection<ChartLineControlViewModel> LineStatusItem
        {
            get
            {
                return m_objModel.LineStatusItem;
            }
            set
            {
                if (m_objModel.LineStatusItem == value)
                {
                    return;
                }
                m_objModel.LineStatusItem = value;
                RaisePropertyChanged(nameof(LineStatusItem));
            }
        }

        public LabelProviderBase PrimaryYAxisLabelProvider
        {
            get
            {
                return m_objModel.PrimaryYAxisLabelProvider;
            }
            set
            {
                if (m_objModel.PrimaryYAxisLabelProvider == value)
                {
                    return;
                }
                m_objModel.PrimaryYAxisLabelProvider = value;
                RaisePropertyChanged(nameof(PrimaryYAxisLabelProvider));
            }
        }

        public LabelProviderBase SecondaryYAxisLabelProvider
        {
            get
            {
                return m_objModel.SecondaryYAxisLabelProvider;
            }
            set
            {
                if (m_objModel.SecondaryYAxisLabelProvider == value)
                {
                    return;
                }
                m_objModel.SecondaryYAxisLabelProvider = value;
                RaisePropertyChanged(nameof(SecondaryYAxisLabelProvider));
            }
        }

        /// <summary>
        /// Cursor readout data read by OnChartMouseMove.
        /// </summary>
        public ChartDataObject SeriesData
        {
            get
            {
                return m_objModel.SeriesData;
            }
            set
            {
                if (m_objModel.SeriesData == value)
                {
                    return;
                }
                m_objModel.SeriesData = value;
                RaisePropertyChanged(nameof(SeriesData));
            }
        }

        public ChartMode PrimaryAxisChartMode
        {
            get
            {
                return m_objModel.PrimaryAxisChartMode;
            }
            // Unlike SetMode, this setter also rebuilds. Switching to None removes each
            // primary-axis series' datum and padding, rebuilds it from raw values, then pads and
            // re-aligns; other modes ask the parent to redraw with datums. Both paths refresh the
            // displayed values and call ResetChartMode on the parent.
            set
            {
                if (m_objModel.PrimaryAxisChartMode == value)
                {
                    return;
                }
                m_mapChartModeByAxisId[IdProvider.PRIMARY_AXIS_ID] = value;
                (PrimaryYAxisLabelProvider as YAxisLabelProvider).IsPercentMode = value == ChartMode.Percentage;
                m_objModel.PrimaryAxisChartMode = value;
                RaisePropertyChanged(nameof(PrimaryAxisChartMode));
                if (value == ChartMode.None)
                {
                    var renderableNames = m_mapRenderableNameSetByAxisId[IdProvider.PRIMARY_AXIS_ID].ToList();
                    foreach (var item in renderableNames)
                    {
                        m_mapDatumValueByName.Remove(item);
                        m_mapFilledTardingTimesByName.TryRemove(item, out List<DateTime> dummy);
                        RestoreSourceData(item);
                    }
                    //recalculate every series's "filled today trading time blank space"
                    FillAllSeriesTodayTradingTimes();
                    MainViewModel.FitChartTime();
                }
                else
                {
                    MainViewModel.UpdateLineByTargetChart(this);
                }
                UpdateAllSeriesDisplayValue();
                MainViewModel.ResetChartMode();
            }
        }

        public ChartMode SecondaryAxisChartMode
        {
            get
            {
                return m_objModel.SecondaryAxisChartMode;
            }
            // Mirrors PrimaryAxisChartMode for the secondary axis and its set of series.
            set
            {
                if (m_objModel.SecondaryAxisChartMode == value)
                {
                    return;
                }
                m_mapChartModeByAxisId[IdProvider.SECONDARY_AXIS_ID] = value;
                (SecondaryYAxisLabelProvider as YAxisLabelProvider).IsPercentMode = value == ChartMode.Percentage;
                m_objModel.SecondaryAxisChartMode = value;
                RaisePropertyChanged(nameof(SecondaryAxisChartMode));
                if (value == ChartMode.None)
                {
                    var renderableNames = m_mapRenderableNameSetByAxisId[IdProvider.SECONDARY_AXIS_ID].ToList();
                    foreach (var item in renderableNames)
                    {
                        m_mapDatumValueByName.Remove(item);
                        m_mapFilledTardingTimesByName.TryRemove(item, out List<DateTime> dummy);
                        RestoreSourceData(item);
                    }

                    //recalculate every series's "filled today trading time blank space"
                    FillAllSeriesTodayTradingTimes();
                    MainViewModel.FitChartTime();
                }
                else
                {
                    MainViewModel.UpdateLineByTargetChart(this);
                }
                UpdateAllSeriesDisplayValue();
                MainViewModel.ResetChartMode();
            }
        }

        public AutoRange PrimaryAutoRange
        {
            get
            {
                return m_objModel.PrimaryAutoRange;
            }
            // ResetYAxisGrowBy switches this to Always for 100 ms.
            set
            {
                if (m_objModel.PrimaryAutoRange == value)
                {
                    return;
                }
                m_objModel.PrimaryAutoRange = value;
                RaisePropertyChanged(nameof(PrimaryAutoRange));
            }
        }

        public AutoRange SecondaryAutoRange
        {
            get
            {
                return m_objModel.SecondaryAutoRange;
            }
            set
            {
                if (m_objModel.SecondaryAutoRange == value)
                {
                    return;
                }
                m_objModel.SecondaryAutoRange = value;
                RaisePropertyChanged(nameof(SecondaryAutoRange));
            }
        }

        public ICommand ClosePaneCommand { get; set; }

        /// <summary>
        /// Bound to ResetYAxisGrowBy in the constructor; the command parameter is the axis to
        /// reset.
        /// </summary>
        public ICommand ResetYAxisGrowByCommand { get; set; }

        public void ZoomExtents()
        {
        }

        /// <summary>
        /// Shows an axis only while at least one series is assigned to it; called after a series is
        /// added or moved.
        /// </summary>
        private void UpdateYAxisVisible()
        {
            IsShowPrimaryYAxis = m_mapRenderableNameSetByAxisId[IdProvider.PRIMARY_AXIS_ID].Count > 0;
            IsShowSecondaryYAxis = m_mapRenderableNameSetByAxisId[IdProvider.SECONDARY_AXIS_ID].Count > 0;
        }


        #endregion
    }
}
