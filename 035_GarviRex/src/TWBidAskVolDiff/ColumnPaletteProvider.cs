/*
 * Colours each column of a chart series by the sign of its own Y value: positive values use the up
 * brush, negative the down brush, and zero gets a white fill with no outline. OnBeginSeriesDraw
 * caches the series data at the start of a draw pass, and both override methods read from that
 * cache, so it must run before them. Errors during colouring are logged and produce a transparent
 * column.
 */
using I4Framework;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.Windows.Media;

namespace TWBidAskVolDiff
{
    public class ColumnPaletteProvider : IFillPaletteProvider, IStrokePaletteProvider
    {
        /// <summary>
        /// Both brushes are looked up once per instance; a missing resource or one that is not a
        /// SolidColorBrush leaves the field null.
        /// </summary>
        private SolidColorBrush upBrush = Func.GetResource("DockQuote_FG_Up_TransParent", null) as SolidColorBrush;
        private SolidColorBrush downBrush = Func.GetResource("DockQuote_FG_Down_TransParent", null) as SolidColorBrush;
        private XyDataSeries<DateTime, long> _theSourceData;

        public void OnBeginSeriesDraw(IRenderableSeries series)
        {
            // This cast is not guarded, so a series holding any other data type throws here.
            this._theSourceData = (XyDataSeries<DateTime, long>)series.DataSeries;
        }

        public Brush OverrideFillBrush(IRenderableSeries series, int index, IPointMetadata metadata)
        {
            try
            {
                // Each bar takes its colour from its own point's value. With Y values [5, -3, 0],
                // bar 1 gets the down colour and bar 2 white.
                int n = 0;
                // A negative index is clamped to 0, so index -1 takes the first point's colour.
                if (index > 0)
                    n = index;

                if (_theSourceData.YValues[n] > 0)
                    return upBrush;
                else if (_theSourceData.YValues[n] < 0)
                    return downBrush;
                else
                    return Brushes.White;

            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                // An out-of-range index or an uncached series lands here, and the column is drawn
                // invisible rather than stopping the render.
                return Brushes.Transparent;
            }
        }

        public Color? OverrideStrokeColor(IRenderableSeries series, int index, IPointMetadata metadata)
        {
            try
            {
                int n = 0;
                if (index > 0)
                    n = index;

                // Zero gives a transparent outline here, while the fill uses white.
                if (_theSourceData.YValues[n] > 0)
                    return upBrush.Color;
                else if (_theSourceData.YValues[n] < 0)
                    return downBrush.Color;
                else
                    return Colors.Transparent;

            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return Colors.Transparent;
            }
        }
    }
}
