/*
 * Defines global settings: mostly read-only values and lookup tables, four Clear methods, settable
 * replay and quote-mode properties, and integer display codes. It extends INotifyPropertyChanged,
 * so listeners can subscribe to PropertyChanged.
 */
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using System.Collections.Generic;
using System.ComponentModel;

namespace Puzzle.Predefine.Interfaces.Services
{
    public interface IGobalSetting : INotifyPropertyChanged
    {
        Dictionary<string, List<string>> GetHistoryOpenCloseTimeData();

        /// <summary>
        /// The three tables that follow are keyed by string and hold an int, a decimal and a
        /// List&lt;decimal&gt; per key.
        /// </summary>
        Dictionary<string, int> BreakRefMultiple
        {
            get;
        }

        Dictionary<string, decimal> BreakRefPercent
        {
            get;
        }

        Dictionary<string, List<decimal>> TASPriceLimit
        {
            get;
        }

        MarginIsIntegerTypeEnum MarginIsIntegerType
        {
            get;
        }

        int ShortDollarGreeks
        {
            get;
        }

        /// <summary>
        /// Typed as MenuGroupItems, so its value is one of that enum's members rather than a member
        /// of a separate order-box enum.
        /// </summary>
        MenuGroupItems OrderBoxType
        {
            get;
        }

        OrderBoxClickTypeEnum OrderBoxClickType
        {
            get;
        }

        string SystemName
        {
            get;
        }

        int TimeToUnSub
        {
            get;
        }

        bool IsUAT
        {
            get;
        }

        int AvgPriceShowDigitLength
        {
            get;
        }

        /// <summary>
        ///尋找資源 - 鍵及預設值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defaultString"></param>
        /// <returns></returns>
        string GetResource(string key, string defaultString);

        /// <summary>
        /// A list of ints rather than a single value, so several second values can be held at once.
        /// </summary>
        List<int> TechnologyChartAutoRefreshSeconds
        {
            get;
        }

        int TechnologyChartSmoothPointCount
        {
            get;
        }

        /// <summary>
        /// Each Clear method pairs with a read-only property above: MarginIsIntegerType,
        /// ShortDollarGreeks, AvgPriceShowDigitLength and OrderBoxClickType.
        /// </summary>
        void ClearMarginIsIntegerType();

        void ClearShortDollarGreeks();

        void ClearAvgPriceShowDigitLength();

        void ClearOrderBoxClickType();

        string MarginLevelCal
        {
            get;
        }

        Dictionary<string, string> WidgetPermission
        {
            get;
        }

        /// <summary>
        /// Looks up a value by control name, alongside the WidgetPermission table, whose values are
        /// also strings.
        /// </summary>
        string GetWidgetPermission(string WidngetControlName);

        string GetCallAuction(string Product);

        //模擬時間互動關聯 rea nnd nw
        QuoteTypeEnum QuoteType
        {
            get;
            set;
        }

        string ServerDate
        {
            get;
            set;
        }

        string ServerTime
        {
            get;
            set;
        }

        string ReplaySpeed
        {
            get;
            set;
        }

        string ReplayDataType
        {
            get;
            set;
        }

        string GreeksList
        {
            get;
            set;
        }

        bool HasTG
        {
            get;
            set;
        }

        bool HasOG
        {
            get;
            set;
        }

        /// <summary>
        /// ServerDate, ServerTime and ReplaySpeed are also settable string properties; these three
        /// methods return strings as well.
        /// </summary>
        string GetServerDate();

        string GetServerTime();

        string GetReplaySpeed();

        int UseDirectX { get; set; }

        int LeftDayType { get; set; } // 1:剩餘天數, 2:到期日

        /// <summary>
        ///IV顯示方式
        ///3:輸入合約界面查詢報價界面IV顯示Skew,4:輸入合約界面查詢報價界面IV顯示Moneyness
        ///5:查詢選擇權界面IV顯示百分比,6:輸入選擇權界面IV顯示百分比
        /// </summary>
        int IVDisplayType { get; set; }

        /// <summary>
        ///Delta顯示方式
        ///1:輸入合約界面delta顯示百分比,2:輸入合約界面delta顯示小數
        /// </summary>
        int DeltaDisplayType { get; set; }

        int ATMStraddleDisplayType { get; set; }

        /// <summary>
        ///Wing顯示方式
        ///100:Price,101:Percent
        /// </summary>
        int WingModel { get; set; }
    }
}
