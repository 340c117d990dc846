using SciChart.Charting.ChartModifiers;

namespace TWDayTrend
{
    /// <summary>
    /// The mouse-wheel zoom of the day-trend chart.
    /// </summary>
    public class CustomMouseWheelModifier : MouseWheelZoomModifier
    {
    }
}
