/*
 * Exposes a public control surface for a timeline chart by forwarding each property and method to
 * the TimelineChartView held in ParentView, which only code inside this assembly can assign. The
 * controller keeps no chart state of its own: charts, lines, columns, points, visibility and
 * styling all live in the view. Each member first tests whether a view is attached. When none is,
 * setters and void calls do nothing, and getters return fixed fallbacks: false for operation
 * results, true for the display toggles, empty collections for listings, and set defaults for
 * interval, mode and axis values. Nothing set before a view exists is remembered.
 */
using M2UIControl.Enums;
using M2UIControl.Models;
using M2UIControl.Utilities;
using M2UIControl.ViewModels;
using M2UIControl.Views;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SciChart.Charting.Visuals.PaletteProviders;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace M2UIControl.Controller
{
    /// <summary>
    /// 連線走勢函數對外控制接口
    /// </summary>
    public class TimelineChartController
    {
        /// <summary>
        /// 控制的介面指標
        /// </summary>
        internal TimelineChartView ParentView { get; set; } = null;

        /// <summary>
        ///控制項初始化完成
        /// </summary>
        public bool IsChartInitialized
        {
            get
            {
                // A missing view counts as not initialized; once a view is attached, readiness is
                // whatever the view reports.
                if (ParentView == null)
                    return false;

                return ParentView.IsChartInitialized;
            }
        }

        /// <summary>
        /// 是否顯示增加新線段的按鈕
        /// </summary>
        public bool IsShowAddNewLineButton
        {
            get
            {
                // With no view the button is reported as shown (true), the same fallback every
                // display toggle in this class uses.
                if (ParentView == null)
                    return true;

                return ParentView.IsShowAddNewLineButton;
            }

            set
            {
                // A value written while no view is attached is discarded, not stored, so the
                // getter keeps answering true until a view exists and then reports the view's own
                // value, not the one written earlier.
                if (ParentView != null)
                    ParentView.IsShowAddNewLineButton = value;
            }
        }

        /// <summary>
        /// 是否顯示刪除圖表的按鈕
        /// </summary>
        public bool IsShowDeleteChartButton
        {
            get
            {
                // Falls back to shown, like the other button toggles; the setter below drops
                // writes made without a view.
                if (ParentView == null)
                    return true;

                return ParentView.IsShowDeleteChartButton;
            }

            set
            {
                if (ParentView != null)
                    ParentView.IsShowDeleteChartButton = value;
            }
        }

        /// <summary>
        /// 是否顯示刪除線段的按鈕
        /// </summary>
        public bool IsShowDeleteLineButton
        {
            get
            {
                // Same true fallback as the other button toggles, so before a view is attached the
                // line-delete button reads as visible.
                if (ParentView == null)
                    return true;

                return ParentView.IsShowDeleteLineButton;
            }

            set
            {
                if (ParentView != null)
                    ParentView.IsShowDeleteLineButton = value;
            }
        }

        /// <summary>
        /// 是否顯示編輯線段的按鈕
        /// </summary>
        public bool IsShowEditLineButton
        {
            get
            {
                // Reads as visible without a view; the setter below follows the same
                // drop-if-no-view rule as the other toggles.
                if (ParentView == null)
                    return true;

                return ParentView.IsShowEditLineButton;
            }

            set
            {
                if (ParentView != null)
                    ParentView.IsShowEditLineButton = value;
            }
        }

        /// <summary>
        /// 是否顯示線段設定的按鈕
        /// </summary>
        public bool IsShowLineSettingButton
        {
            get
            {
                if (ParentView == null)
                    return true;

                return ParentView.IsShowLineSettingButton;
            }

            set
            {
                if (ParentView != null)
                    ParentView.IsShowLineSettingButton = value;
            }
        }

        /// <summary>
        /// 圖表垂直線的顯示狀態
        /// </summary>
        public bool ChartVerticalLineVisible
        {
            get
            {
                // The vertical, horizontal and cross line toggles are three separate view
                // properties, and each defaults to visible (true) when no view is attached.
                if (ParentView == null)
                    return true;

                return ParentView.ChartVerticalLineVisible;
            }

            set
            {
                if (ParentView != null)
                    ParentView.ChartVerticalLineVisible = value;
            }
        }

        /// <summary>
        /// 圖表水平線的顯示狀態
        /// </summary>
        public bool ChartHorizontalLineVisible
        {
            get
            {
                if (ParentView == null)
                    return true;

                return ParentView.ChartHorizontalLineVisible;
            }

            set
            {
                // Setting this only affects the horizontal line; the vertical and cross line
                // states are changed through their own properties.
                if (ParentView != null)
                    ParentView.ChartHorizontalLineVisible = value;
            }
        }

        /// <summary>
        /// 圖表十字線的顯示狀態
        /// </summary>
        public bool ChartCrossLineVisible
        {
            get
            {
                if (ParentView == null)
                    return true;

                return ParentView.ChartCrossLineVisible;
            }

            set
            {
                if (ParentView != null)
                    ParentView.ChartCrossLineVisible = value;
            }
        }

        /// <summary>
        /// 是否顯示秒數區間
        /// </summary>
        public bool IsShowSecInterval
        {
            get
            {
                // Without a view the second-interval display reads as enabled (true), even though
                // the Interval fallbacks below describe a minute interval.
                if (ParentView == null)
                    return true;

                return ParentView.IsShowSecInterval;
            }

            set
            {
                if (ParentView != null)
                    ParentView.IsShowSecInterval = value;
            }
        }

        /// <summary>
        /// 是否顯示標題
        /// </summary>
        public bool IsShowTitle
        {
            get
            {
                if (ParentView == null)
                    return true;

                return ParentView.IsShowTitle;
            }

            set
            {
                if (ParentView != null)
                    ParentView.IsShowTitle = value;
            }
        }

        /// <summary>
        /// 是否顯示總覽圖
        /// </summary>
        public bool IsShowOverview
        {
            get
            {
                if (ParentView == null)
                    return true;

                return ParentView.IsShowOverview;
            }

            set
            {
                if (ParentView != null)
                    ParentView.IsShowOverview = value;
            }
        }

        /// <summary>
        /// 是否Y軸以0為圓心
        /// </summary>
        public bool IsYAxisZeroCenter
        {
            get
            {
                // The no-view fallback claims a zero-centred Y axis (true), so code reading this
                // before a view exists receives that assumption.
                if (ParentView == null)
                    return true;

                return ParentView.IsYAxisZeroCenter;
            }

            set
            {
                if (ParentView != null)
                    ParentView.IsYAxisZeroCenter = value;
            }
        }

        /// <summary>
        /// 目前正在送資料
        /// </summary>
        public bool IsLoading
        {
            get
            {
                // No view means nothing is being sent, so the fallback is false rather than the
                // true used by the display toggles.
                if (ParentView == null)
                    return false;

                return ParentView.IsLoading;
            }
        }

        /// <summary>
        /// 顯示近期時間長度
        /// </summary>
        public int CurrentTimeAmount
        {
            get
            {
                // 0 is returned with no view; SetTimeAmount is the way to change this value once a
                // view is attached.
                if (ParentView == null)
                    return 0;

                return ParentView.CurrentTimeAmount;
            }
        }

        /// <summary>
        /// 區間
        /// </summary>
        public int Interval
        {
            get
            {
                // Falls back to 1 rather than 0, so together with the Minute fallback of
                // IntervalType an unattached controller describes a one-minute interval, and a
                // caller dividing by this value does not hit zero.
                if (ParentView == null)
                    return 1;

                return ParentView.Interval;
            }
        }

        /// <summary>
        /// 固定顯示天數
        /// </summary>
        public int FixedDays
        {
            get
            {
                // 0 is the value SetFixedDays documents as switching the fixed-days feature off,
                // so an unattached controller reports that feature as disabled.
                if (ParentView == null)
                    return 0;

                return ParentView.FixedDays;
            }
        }

        /// <summary>
        /// 區間類型
        /// </summary>
        public IntervalType IntervalType
        {
            get
            {
                // Minute is the fallback here and Interval falls back to 1; SetDisplayInterval
                // sets both values together on the view.
                if (ParentView == null)
                    return IntervalType.Minute;

                return ParentView.IntervalType;
            }
        }

        /// <summary>
        /// 顯示模式
        /// </summary>
        public ChartMode Mode
        {
            get
            {
                // None is the ChartMode that shows plain point values, so the fallback describes
                // the chart's default display rather than percentage or change mode.
                if (ParentView == null)
                    return ChartMode.None;

                return ParentView.Mode;
            }
        }

        /// <summary>
        /// Y 軸標籤的類型
        /// </summary>
        public YAxisDisplayType YAxisDisplayType
        {
            get
            {
                // Price is the fallback, meaning the view is assumed to label the Y axis with
                // plain prices when nothing else is known.
                if (ParentView == null)
                    return YAxisDisplayType.Price;

                return ParentView.YAxisDisplayType;
            }
            set
            {
                // Dropped when no view is attached, so the getter returns Price afterwards
                // whatever was written.
                if (ParentView != null)
                    ParentView.YAxisDisplayType = value;
            }
        }

        /// <summary>
        /// 增加圖表
        /// </summary>
        /// <param name="strName">圖表名稱</param>
        /// <param name="iYAxisDecimalPoint">Y 軸小數位數</param>
        /// <returns></returns>
        public bool AddChart(string strName, int iYAxisDecimalPoint)
        {
            // false here cannot be told apart from the view refusing the chart, for example a name
            // it rejects; the decimal-point count goes to the view unchanged.
            if (ParentView == null)
                return false;

            return ParentView.AddChart(strName, iYAxisDecimalPoint);
        }

        /// <summary>
        /// 刪除
        /// </summary>
        /// <param name="strName">圖表名稱</param>
        /// <returns></returns>
        public bool DeleteChart(string strName)
        {
            // Charts are addressed by the name given to AddChart; without a view the result is
            // false.
            if (ParentView == null)
                return false;

            return ParentView.DeleteChart(strName);
        }

        /// <summary>
        /// 取回圖表資料
        /// </summary>
        /// <param name="strName">圖表名稱</param>
        /// <returns></returns>
        public TechnicalChartViewModel GetChart(string strName)
        {
            // Unlike the listing methods further down, this returns null rather than an empty
            // object when no view is attached, so callers must check the result.
            return ParentView?.GetChart(strName);
        }

        /// <summary>
        /// 初始化時間走勢
        /// </summary>
        /// <param name="objSetting">時間走勢設定檔</param>
        public void Initial(TechnicalCharSetting objSetting)
        {
            // Without a view the setting object is not kept anywhere, so Initial must be called
            // again after a view is attached for the setting to take effect.
            ParentView?.Initial(objSetting);
        }

        /// <summary>
        /// 設定圖表時間區間
        /// </summary>
        /// <param name="iInterval">時間區間數量</param>
        /// <param name="enumType">時間區間類型</param>
        public void SetDisplayInterval(int iInterval, IntervalType enumType)
        {
            // The interval count and its type travel as a pair; the Interval and IntervalType
            // getters read them back from the view.
            ParentView?.SetDisplayInterval(iInterval, enumType);
        }

        /// <summary>
        /// 設定圖表將會顯示固定天數的資料
        /// </summary>
        /// <param name="iDays">天數，當為 0 時則關閉功能</param>
        public void SetFixedDays(int iDays)
        {
            // Forwards the day count untouched, including 0, which the parameter documentation
            // defines as turning the feature off; FixedDays reads the value back.
            ParentView?.SetFixedDays(iDays);
        }

        /// <summary>
        /// 增加線段
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strLineName">線段名稱</param>
        /// <param name="daColor">線段顏色</param>
        /// <param name="bIsSecondaryYAxis">是否掛在第二Y軸</param>
        /// <returns></returns>
        public bool AddLine(string strChartName, string strLineName, Color daColor, bool bIsSecondaryYAxis = false)
        {
            // bIsSecondaryYAxis defaults to false, so unless a caller asks otherwise the line is
            // placed on the primary Y axis.
            if (ParentView == null)
                return false;

            return ParentView.AddLine(strChartName, strLineName, daColor, bIsSecondaryYAxis);
        }

        /// <summary>
        /// 增加 Column
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strColumnName">Column 名稱</param>
        /// <param name="paletteProvider">PaletteProvider</param>
        /// <param name="bIsSecondaryYAxis">是否掛在第二Y軸</param>
        /// <returns></returns>
        public bool AddColumn(string strChartName, string strColumnName, IPaletteProvider paletteProvider, bool bIsSecondaryYAxis = false)
        {
            // The SciChart palette provider is handed to the view as is; the controller does not
            // inspect or wrap it.
            if (ParentView == null)
                return false;

            return ParentView.AddColumn(strChartName, strColumnName, paletteProvider, bIsSecondaryYAxis);
        }

        /// <summary>
        /// 增加線段上的點
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strLineName">線段名稱</param>
        /// <param name="daTime">時間</param>
        /// <param name="dValue">數據</param>
        /// <returns></returns>
        public bool AddPoint(string strChartName, string strLineName, DateTime daTime, double dValue)
        {
            // One point per call, identified by chart name, line name and timestamp. false is
            // returned both when no view exists and when the view rejects the point.
            if (ParentView == null)
                return false;

            return ParentView.AddPoint(strChartName, strLineName, daTime, dValue);
        }

        /// <summary>
        /// 確認是否有收到第一比交易資訊
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strLineName">線段名稱</param>
        /// <returns></returns>
        public bool IsReceiveFirstData(string strChartName, string strLineName)
        {
            // Without a view this reports that no first data has arrived (false), so a caller
            // waiting on it never sees the line as ready.
            if (ParentView == null)
                return false;

            return ParentView.IsReceiveFirstData(strChartName, strLineName);
        }


        /// <summary>
        /// 讓線段可以繪圖
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strLineName">線段名稱</param>
        public void SetLineCanDrawData(string strChartName, string strLineName)
        {
            // Drawing for a named line is switched on only through the view; with no view attached
            // the request has no lasting effect.
            ParentView?.SetLineCanDrawData(strChartName, strLineName);
        }

        /// <summary>
        /// 增加歷史資料
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strLineName">線段名稱</param>
        /// <param name="arrData">歷史資料</param>
        /// <param name="enumType">區間類型</param>
        /// <returns></returns>
        public bool AddHistoryData(string strChartName, string strLineName, List<PointData> arrData, IntervalType enumType)
        {
            // The history list and its interval type go to the view unchanged, so the controller
            // neither sorts nor copies the points.
            if (ParentView == null)
                return false;

            return ParentView.AddHistoryData(strChartName, strLineName, arrData, enumType);
        }

        /// <summary>
        /// 設定圖表可視
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="bIsVisible">是否可視</param>
        /// <returns></returns>
        public bool SetChartVisible(string strChartName, bool bIsVisible)
        {
            // false covers both the missing view and a view that did not apply the change.
            if (ParentView == null)
                return false;

            return ParentView.SetChartVisible(strChartName, bIsVisible);
        }

        /// <summary>
        /// 啟動檢查是否需要補歷史資料
        /// </summary>
        public void CheckNeedMoreData()
        {
            // The public name differs from the view method it calls, ProcessInsufficientData; with
            // no view nothing is checked.
            ParentView?.ProcessInsufficientData();
        }

        /// <summary>
        /// 取得圖表可視
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <returns></returns>
        public bool GetChartVisible(string strChartName)
        {
            // With no view a chart reports as not visible (false), the opposite of the true
            // fallback used by the display toggles above.
            if (ParentView == null)
                return false;

            return ParentView.GetChartVisible(strChartName);
        }

        /// <summary>
        /// 設定線段可視
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strLineName">線段名稱</param>
        /// <param name="bIsVisible">是否可視</param>
        /// <param name="checkMoreData">是否啟動檢查是否需要補歷史資料</param>
        /// <returns></returns>
        public bool SetLineVisible(string strChartName, string strLineName, bool bIsVisible, bool checkMoreData = true)
        {
            // checkMoreData defaults to true, so unless the caller passes false the view is asked
            // to look for missing history along with the visibility change; the flag is passed
            // through unchanged.
            if (ParentView == null)
                return false;

            return ParentView.SetLineVisible(strChartName, strLineName, bIsVisible, checkMoreData);
        }

        /// <summary>
        /// 取得線段可視
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strLineName">線段名稱</param>
        /// <returns></returns>
        public bool GetLineVisible(string strChartName, string strLineName)
        {
            if (ParentView == null)
                return false;

            // Same false-means-hidden fallback as GetChartVisible, applied to a single line.
            return ParentView.GetLineVisible(strChartName, strLineName);
        }

        /// <summary>
        /// 取得線段 Axis Id
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strLineName">線段名稱</param>
        /// <param name="axis">PrimaryAxis 或 SecondaryAxis</param>
        /// <returns></returns>
        public string GetLineAxisId(string strChartName, string strLineName, string axis)
        {
            // The axis argument names which axis is meant, primary or secondary, and the view
            // returns the id bound there.
            if (ParentView != null)
                return ParentView.GetLineAxisId(strChartName, strLineName, axis);

            // With no view the primary axis id is returned no matter which axis was asked for.
            return GlobalDefine.PrimaryAxisId;
        }

        /// <summary>
        /// 設定線段 Axis Id
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strLineName">線段名稱</param>
        /// <param name="axis">PrimaryAxis 或 SecondaryAxis</param>
        /// <param name="axisId">PrimaryAxis 或 SecondaryAxis</param>
        public void SetLineAxisId(string strChartName, string strLineName, string axis, string axisId)
        {
            // Ignored without a view, so GetLineAxisId will keep returning the primary axis id
            // until a view is attached.
            ParentView?.SetLineAxisId(strChartName, strLineName, axis, axisId);
        }

        /// <summary>
        /// 設定模式
        /// </summary>
        /// <param name="enumMode">模式</param>
        public void SetMode(ChartMode enumMode)
        {
            // The mode chosen here is what the Mode getter reads back from the view.
            ParentView?.SetMode(enumMode);
        }

        /// <summary>
        /// 設定近期時間長度
        /// </summary>
        /// <param name="iAmount">数量</param>
        public void SetTimeAmount(int iAmount)
        {
            // The amount is what CurrentTimeAmount reads back; with no view it stays at the 0
            // fallback.
            ParentView?.SetTimeAmount(iAmount);
        }

        /// <summary>
        /// 定位图表最后一个点到右侧横轴
        /// </summary>
        public void GoToLastPoint()
        {
            // Calls ShowLastPoint on the view; no point data is read or changed here.
            ParentView?.ShowLastPoint();
        }

        /// <summary>
        /// 取得完整原始資料
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strLineName">線段名稱</param>
        /// <param name="enumType">資料區間類型</param>
        /// <returns></returns>
        public SortedDictionary<DateTime, double> GetSourceData(string strChartName, string strLineName, IntervalType enumType)
        {
            // The fallback when no view is attached is a new empty dictionary rather than null, so
            // callers can enumerate the result without a null check. Each call yields a fresh
            // instance, so filling it changes nothing in the chart. The interval type handed to
            // the view is the one the caller requested.
            return ParentView?.GetSourceData(strChartName, strLineName, enumType) ??
                   new SortedDictionary<DateTime, double>();
        }

        /// <summary>
        /// 取得圖表名稱
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllChartNames()
        {
            // A new empty list is created on each call without a view, so callers can enumerate
            // the result and adding to it changes no chart.
            return ParentView?.GetAllChartNames() ?? new List<string>();
        }

        /// <summary>
        /// 取得圖內 Series 名稱和類型（包含線、柱子、蠟燭、面積等）
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <returns></returns>
        public List<KeyValuePair<string, Type>> GetChartAllSeriesInfos(string strChartName)
        {
            // Each entry pairs a series name with the runtime Type of that series, so callers can
            // tell lines, columns and other series apart; with no view the result is a new empty
            // list.
            return ParentView?.GetChartAllSeriesInfos(strChartName) ?? new List<KeyValuePair<string, Type>>();
        }

        /// <summary>
        /// 圖表显示范围缓存
        /// </summary>
        public void CacheVisibleRange()
        {
            // The cached range lives in the view, so a later ResotreVisibleRange only has
            // something to restore if the same view is still attached.
            ParentView?.CacheVisibleRange();
        }
        /// <summary>
        /// 圖表显示范围恢复
        /// </summary>
        public void ResotreVisibleRange()
        {
            // Restores whatever CacheVisibleRange stored in the view; with no view attached
            // nothing happens.
            ParentView?.ResotreVisibleRange();
        }

        /// <summary>
        /// 設定線段顏色與粗細（僅針對 Default SeriesStyleType）
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strLineName">線段名稱</param>
        /// <param name="objColor">顏色</param>
        /// <param name="iThickness">粗細</param>
        /// <returns></returns>
        public bool SetLineStyle(string strChartName, string strLineName, Color objColor, int iThickness)
        {
            // Colour and thickness are applied together in one call; false is returned when no
            // view is attached.
            if (ParentView != null)
                return ParentView.SetLineStyle(strChartName, strLineName, objColor, iThickness);

            return false;
        }

        /// <summary>
        /// 取得線段顏色與粗細（僅針對 Default SeriesStyleType）
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strLineName">線段名稱</param>
        /// <param name="objColor">顏色</param>
        /// <param name="iThickness">粗細</param>
        /// <returns></returns>
        public bool GetLineStyle(string strChartName, string strLineName, out Color objColor, out int iThickness)
        {
            if (ParentView != null)
                return ParentView.GetLineStyle(strChartName, strLineName, out objColor, out iThickness);

            // C# requires out parameters to be assigned before returning, so placeholder values
            // (red, thickness 1) are filled in and the false result marks them as not read from
            // any line.
            objColor = Colors.Red;
            iThickness = 1;
            return false;
        }

        /// <summary>
        /// 取得線段 SeriesStyleType
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strLineName">線段名稱</param>
        /// <param name="styleType">SeriesStyleType</param>
        /// <returns></returns>
        public bool GetLineStyleType(string strChartName, string strLineName, out SeriesStyleType styleType)
        {
            if (ParentView != null)
                return ParentView.GetLineStyleType(strChartName, strLineName, out styleType);

            // Default is assigned only to satisfy the out parameter; the false return tells the
            // caller no line was consulted.
            styleType = SeriesStyleType.Default;
            return false;
        }

        /// <summary>
        /// 設定線段 SeriesStyleType
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strLineName">線段名稱</param>
        /// <param name="styleType">SeriesStyleType</param>
        public void SetLineStyleType(string strChartName, string strLineName, SeriesStyleType styleType)
        {
            // Pairs with GetLineStyleType; the chosen style type decides whether the colour and
            // thickness setters apply, as their documentation notes.
            ParentView?.SetLineStyleType(strChartName, strLineName, styleType);
        }

        /// <summary>
        /// 調整螢幕上照著傳入的圖表順序顯示
        /// </summary>
        /// <param name="arrChartName">圖表名子陣列</param>
        public void ChangePosition(List<string> arrChartName)
        {
            // The list order is the display order the view is asked to use; the controller passes
            // the list itself, not a copy.
            ParentView?.ChangePosition(arrChartName);
        }

        /// <summary>
        /// 補歷史資料
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strLineName">線段名稱</param>
        /// <param name="enumIntervalType">補資料區間類型</param>
        /// <returns></returns>
        public bool RestoreComplete(string strChartName, string strLineName, IntervalType enumIntervalType)
        {
            // The interval type tells the view which kind of history the backfill used; false
            // covers both a missing view and a view-side failure.
            if (ParentView == null)
                return false;

            return ParentView.RestoreComplete(strChartName, strLineName, enumIntervalType);
        }

        /// <summary>
        /// 刪除線段
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strLineName">線段名稱</param>
        /// <returns></returns>
        public bool DeleteLine(string strChartName, string strLineName)
        {
            if (ParentView == null)
                return false;

            // Lines are found by chart name and line name, the same pair used when they were
            // added.
            return ParentView.DeleteLine(strChartName, strLineName);
        }

        /// <summary>
        /// 在主圖與附圖之間轉換線段
        /// </summary>
        /// <param name="strChartName">圖表名稱</param>
        /// <param name="strLineName">線段名稱</param>
        /// <param name="iIndex">要替換的位置，不可超過目前圖表數量</param>
        /// <returns></returns>
        public bool ChangeLineIndex(string strChartName, string strLineName, int iIndex)
        {
            // The upper bound on iIndex given in the parameter documentation is not tested here;
            // the index reaches the view as given.
            if (ParentView == null)
                return false;

            return ParentView.ChangeLineIndex(strChartName, strLineName, iIndex);
        }
        /// <summary>
        /// Returns whatever object the view supplies for the line's last value; with no view the
        /// result is the boxed bool false rather than null.
        /// </summary>
        public object GetLastValue(string strChartName, string strLineName)
        {
            if (ParentView != null)
                return ParentView.GetLastValue(strChartName, strLineName);

            return false;
        }

        /// <summary>
        /// 可選, 如果報價拆分請提供報價服務, 否則會導致點差功能能失效
        /// </summary>
        /// <param name="service">報價服務</param>
        public void InjectQuoteService(IQuoteService service)
        {
            // The service is not kept by the controller, so if it is passed before a view is
            // attached it has to be injected again afterwards.
            ParentView?.InjectQuoteService(service);
        }

        /// <summary>
        /// The symbol string goes to the view unchanged; with no view attached the call does
        /// nothing.
        /// </summary>
        public void SetSymbol(string strSymbol)
        {
            ParentView?.SetSymbol(strSymbol);
        }

    }
}
