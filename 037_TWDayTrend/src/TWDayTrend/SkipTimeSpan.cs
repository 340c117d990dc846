using SciChart.Data.Model;
using System.Collections.Generic;

namespace TWDayTrend
{
    /// <summary>
    /// The trading sessions of the shown symbol as times of day (Min the open, Max the close);
    /// the time outside them is skipped.
    /// </summary>
    public class SkipTimeSpan
    {
        public SkipTimeSpan(IEnumerable<TimeSpanRange> businessHours)
        {
            BusinessHours = new List<TimeSpanRange>(businessHours);
        }

        public IList<TimeSpanRange> BusinessHours { get; }
    }
}
