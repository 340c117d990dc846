using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace TWDayTrend
{
    /// <summary>
    /// Time labels of the day-trend axes. TrySetDayBack records a holiday rollback here: that a
    /// day back was set, over how many days, and the bar time it was set at.
    /// </summary>
    public class DiscontinuousLabelProvider : DiscontinuousDateTimeLabelProvider
    {
        public bool needSetDayBack;
        public int setBackDayCount;
        public DateTime BackTime;
    }
}
