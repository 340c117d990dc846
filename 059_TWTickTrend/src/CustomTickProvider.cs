/*
 * Splits the axis's visible range into four equal steps and returns five major ticks that include
 * both ends.
 */
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using System.Collections.Generic;

namespace TWTickTrend
{
    public class CustomTickProvider : NumericTickProvider
    {
        private const int MajorTickCount = 4;

        public override IList<double> GetMajorTicks(IAxisParams axis)
        {
            var range = (SciChart.Data.Model.DoubleRange)axis.VisibleRange;
            var majorTicks = new double[MajorTickCount + 1];

            // E.g. a range of 100 to 200 gives a step of 25 and ticks at 100, 125, 150, 175 and
            // 200.
            var step = range.Diff / (MajorTickCount);
            var first = range.Min;
            for (var k = 0; k < MajorTickCount + 1; k++)
            {
                majorTicks[k] = first + (step * k);
            }

            return majorTicks;
        }
    }
}
