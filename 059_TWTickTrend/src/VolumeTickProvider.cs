/*
 * Returns three major ticks at one, two and three thirds of the visible maximum, each rounded to a
 * whole number. Neither zero nor the range minimum is a tick.
 */
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;

namespace TWTickTrend
{
    public class VolumeTickProvider : NumericTickProvider
    {
        private const int MajorTickCount = 3;

        public override IList<double> GetMajorTicks(IAxisParams axis)
        {
            var range = (SciChart.Data.Model.DoubleRange)axis.VisibleRange;
            var majorTicks = new double[MajorTickCount];
            // E.g. a maximum of 10 gives ticks at 3, 7 and 10.
            var step = range.Max / (MajorTickCount);
            for (var k = 1; k < (MajorTickCount + 1); k++)
            {
                majorTicks[k - 1] = Math.Round(step * k);
            }

            return majorTicks;
        }
    }
}
