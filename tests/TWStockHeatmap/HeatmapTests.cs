/*
 * Checks the tile view model's change and percent text for futures quotes, the colour band
 * GetBandButton picks for a percent and a range step, and Squarify's treemap rectangles. The quote
 * prices are scaled integers.
 */
using System.Collections.Generic;
using System.Linq;
using GarviRex;
using TWStockHeatmap.ViewModels;
using Xunit;

namespace Tests.TWStockHeatmap
{
    /// <summary>056's tiles: the change and percent of a quote, the band a percent falls in for the chosen range, and the treemap layout.</summary>
    public class HeatmapTests
    {
        /// <summary>
        /// Quote prices carry this scale factor, so 150 * Scale is shown as "150".
        /// </summary>
        const long Scale = 10000000000L;

        [Fact]
        public void QuoteGivesChangeAndPercentOnTheReferenceElseYesterdaysClose()
        {
            var tile = new QuoteDataViewModel { Symbol = "TC.F.TWF.TXF.202703" };
            // 150 / 5000 = 3%, shown as "3.00" with the sign "+", and a volume of 12.
            tile.Update(new QuoteDataFuture { Symbol = tile.Symbol, Change = 150 * Scale, ReferencePrice = 5000 * Scale, TradeVolume = 12 });
            Assert.Equal(new[] { "150", "3.00", "+", "12" }, new[] { tile.ShowChange, tile.ShowChangePercent, tile.ShowChangeUpOrDown, tile.ShowTradeVolume });
            Assert.Equal(12d, tile.douTradeVolume);

            // Without a reference price, yesterday's close is used: -50 / 5000 = -1%. The text
            // shows the absolute value "1.00" with the sign "-", the numeric field keeps -1, and a
            // zero volume is shown as "-".
            tile.Update(new QuoteDataFuture { Symbol = tile.Symbol, Change = -50 * Scale, YClosedPrice = 5000 * Scale });
            Assert.Equal(new[] { "1.00", "-", "-" }, new[] { tile.ShowChangePercent, tile.ShowChangeUpOrDown, tile.ShowTradeVolume });
            Assert.Equal(-1d, tile.douChangePercent);
        }

        [Fact]
        public void QuoteWithoutChangeAfterOneWithChangeGivesNoPercent()
        {
            var tile = new QuoteDataViewModel { Symbol = "TC.F.TWF.TXF.202703" };
            tile.Update(new QuoteDataFuture { Symbol = tile.Symbol, Change = 150 * Scale, ReferencePrice = 5000 * Scale });
            // This quote carries no Change, so the percent drops to 0 rather than keeping the
            // earlier 3%.
            tile.Update(new QuoteDataFuture { Symbol = tile.Symbol, ReferencePrice = 5000 * Scale });
            Assert.Equal(0d, tile.douChangePercent);
        }

        [Fact]
        public void BandFollowsTheRangeStepAsTheTileColourDoes()
        {
            // With step 1, 0.996 already falls in the first up band but 0.994 stays flat, so the
            // cut lies between them, not at 1 exactly.
            Assert.Equal("ButtonUP1", TWStockHeatmapViewModel.GetBandButton(0.996, 1));
            Assert.Equal("ButtonPar", TWStockHeatmapViewModel.GetBandButton(0.994, 1));
            Assert.Equal("ButtonDown1", TWStockHeatmapViewModel.GetBandButton(-1, 1));
            // With step 1, 9.5 falls in band 3.
            Assert.Equal("ButtonUP3", TWStockHeatmapViewModel.GetBandButton(9.5, 1));
            // With step 2 the bands widen: 5.9 is only band 2, and 1.5 stays flat.
            Assert.Equal("ButtonUP2", TWStockHeatmapViewModel.GetBandButton(5.9, 2));
            Assert.Equal("ButtonDown3", TWStockHeatmapViewModel.GetBandButton(-6, 2));
            Assert.Equal("ButtonPar", TWStockHeatmapViewModel.GetBandButton(1.5, 2));
        }

        [Fact]
        public void TreemapSharesTheWholeAreaByWeight()
        {
            // The weights sum to 24, which is the 6 by 4 area, so each rectangle's area must equal
            // its weight.
            var weights = new List<double> { 6, 6, 4, 3, 2, 2, 1 };
            // Each rectangle is returned as [x, y, width, height], in the same order as the
            // weights.
            List<double[]> rects = TWStockHeatmapViewModel.Squarify(weights, 6, 4);
            Assert.Equal(weights.Count, rects.Count);
            for (int i = 0; i < rects.Count; i++)
            {
                Assert.Equal(weights[i], rects[i][2] * rects[i][3], 6);
                // The 1e-9 margins absorb floating-point error at the area's edges.
                Assert.True(rects[i][0] >= -1e-9 && rects[i][1] >= -1e-9 && rects[i][0] + rects[i][2] <= 6 + 1e-9 && rects[i][1] + rects[i][3] <= 4 + 1e-9);
            }
            // No two tiles overlap.
            for (int i = 0; i < rects.Count; i++)
                for (int j = i + 1; j < rects.Count; j++)
                    Assert.False(rects[i][0] + 1e-9 < rects[j][0] + rects[j][2] && rects[j][0] + 1e-9 < rects[i][0] + rects[i][2]
                        && rects[i][1] + 1e-9 < rects[j][1] + rects[j][3] && rects[j][1] + 1e-9 < rects[i][1] + rects[i][3]);
            // With zero width, every rectangle has zero area.
            Assert.All(TWStockHeatmapViewModel.Squarify(new List<double> { 1, 2 }, 0, 4), r => Assert.Equal(0, r[2] * r[3]));
        }
    }
}
