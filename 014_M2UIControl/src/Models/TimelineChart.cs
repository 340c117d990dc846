/*
 * Plain auto-properties with no logic, holding the timeline chart's interval, time amount, modes,
 * visible index ranges, time-axis providers and its collections of panes and time-amount buttons.
 */
using M2UIControl.Enums;
using M2UIControl.Providers;
using M2UIControl.ViewModels;
using SciChart.Data.Model;
using System.Collections.ObjectModel;

namespace M2UIControl.Models
{
    /// <summary>
    /// Values of the timeline chart view, kept for TimelineChartView.
    /// </summary>
    public class TimelineChart
    {
        /// <summary>
        /// The interval value and type pair that IntervalConverter compares against each button's
        /// parameter.
        /// </summary>
        public int Interval { get; set; }
        public IntervalType IntervalType { get; set; }
        public int CurrentTimeAmount { get; set; }
        public int FixedDays { get; set; }
        public ChartMode Mode { get; set; }
        public YAxisDisplayType YAxisDisplayType { get; set; }
        public bool IsLoading { get; set; }
        public bool IsChartInitialized { get; set; }
        public bool IsShowGoToLastPoint { get; set; }
        public bool IsShowLineFunctionPanel { get; set; }
        public bool IsShowTimeAmountButtons { get; set; }
        public bool IsYAxisZeroCenter { get; set; }
        /// <summary>
        /// IndexRange counts slot indexes, not times.
        /// </summary>
        public IndexRange VisibleRange { get; set; }
        public IndexRange VisibleRangeLimit { get; set; }
        /// <summary>
        /// The time-axis providers defined in AxisProviders.
        /// </summary>
        public XAxisLabelProvider XAxisLabelProvider { get; set; }
        public XAxisTickProvider XAxisTickProvider { get; set; }
        public ObservableCollection<TechnicalChartViewModel> TechnicalCharts { get; set; }
        public ObservableCollection<TimeAmountViewModel> TimeAmountList { get; set; }
    }
}
