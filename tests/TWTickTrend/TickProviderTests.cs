/*
 * Runs two tick providers against a minimal axis that has only a visible range, and checks the
 * major ticks each one returns.
 */
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using TWTickTrend;
using Xunit;

namespace Tests.TWTickTrend
{
    public class TickProviderTests
    {
        /// <summary>
        /// Implementing IAxisParams needs only VisibleRange.
        /// </summary>
        private class Axis : IAxisParams
        {
            public IRange VisibleRange { get; set; }
        }

        [Fact]
        public void PriceTicksSplitTheRangeInFourSteps()
        {
            // The range 100 to 120 is split into four steps of 5, with both ends included.
            var ticks = new CustomTickProvider().GetMajorTicks(new Axis { VisibleRange = new DoubleRange(100, 120) });
            Assert.Equal(new double[] { 100, 105, 110, 115, 120 }, ticks);
        }

        [Fact]
        public void VolumeTicksAreThirdsOfTheTop()
        {
            // For 0 to 90 the ticks are a third, two thirds and all of the top, and zero itself is
            // not included.
            var ticks = new VolumeTickProvider().GetMajorTicks(new Axis { VisibleRange = new DoubleRange(0, 90) });
            Assert.Equal(new double[] { 30, 60, 90 }, ticks);
        }
    }
}
