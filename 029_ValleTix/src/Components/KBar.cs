/*
 * Draws candles for the bars in the chart's view window as three paths, one for wicks, one for
 * rising bodies and one for falling bodies. All three are rebuilt from scratch on every draw.
 * TC_SetTechData takes TC_viewMax and TC_viewMin from the same window that TC_DrawTech draws. The
 * colours are set by TC_SetComponent and returned by TC_GetParameter.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using ValleTix.Components.Base;
using ValleTix.Controller;

namespace ValleTix.Components
{
    /// <summary>
    /// The chart's K bars (candles). The parameter names the border, rising and falling colours,
    /// for example "White,Red,Green".
    /// </summary>
    public class KBar : BaseControl
    {
        private Brush border = Brushes.White, up = Brushes.Red, down = Brushes.Green;
        private readonly Path upPath = new Path(), downPath = new Path(), wickPath = new Path();

        public KBar()
        {
            Tech_Canvas.Children.Add(wickPath);
            Tech_Canvas.Children.Add(upPath);
            Tech_Canvas.Children.Add(downPath);
        }

        private System.Collections.Generic.List<KData> ViewBars()
        {
            var bars = TC_mainCtrl.TC_DataList_All;
            // The start is clamped to the list size and the length to what remains, so GetRange
            // does not throw when the window runs past the data. With 50 bars, index 45 and count
            // 20, the call is GetRange(45, 5).
            int start = System.Math.Min(ViewBarIndex, bars.Count);
            return bars.GetRange(start, System.Math.Min(ViewBarCount, bars.Count - start));
        }

        public override void TC_SetComponent(string param)
        {
            string[] colors = param.Split(',');
            // With fewer than three parts, the current colours stay unchanged.
            if (colors.Length < 3)
                return;
            BrushConverter bc = new BrushConverter();
            border = (Brush)bc.ConvertFromString(colors[0]);
            up = (Brush)bc.ConvertFromString(colors[1]);
            down = (Brush)bc.ConvertFromString(colors[2]);
        }

        public override string TC_GetParameter()
        {
            return border + "," + up + "," + down;
        }

        /// <summary>
        /// The view range is the highest high and the lowest low of the bars in view.
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            // Starting at 0 makes an empty or all-missing window give a 0..0 range. The first flag
            // lets the first valid bar set both ends, so values of any sign work.
            TC_viewMax = 0;
            TC_viewMin = 0;
            bool first = true;
            foreach (KData k in ViewBars())
            {
                if (k.High == long.MinValue || k.Low == long.MinValue)
                    continue;
                if (first || k.High > TC_viewMax) TC_viewMax = k.High;
                if (first || k.Low < TC_viewMin) TC_viewMin = k.Low;
                first = false;
            }
        }

        public override void TC_DrawTech()
        {
            StreamGeometry upBars = new StreamGeometry(), downBars = new StreamGeometry(), wicks = new StreamGeometry();
            double dh = UnitHeight, max = TC_scaleMax, half = (BarWidth - BarGap) / 2;
            if (TC_mainCtrl.TC_DataList_All.Count > 0 && ViewBarCount > 0 && max > TC_scaleMin)
            {
                using (StreamGeometryContext cu = upBars.Open(), cd = downBars.Open(), cw = wicks.Open())
                {
                    int i = 0;
                    foreach (KData k in ViewBars())
                    {
                        // i advances before the skip, so a bar with no open or close leaves a gap
                        // and the later bars keep their positions.
                        double x = i++ * BarWidth + BarWidth / 2;
                        if (k.Open == long.MinValue || k.Close == long.MinValue)
                            continue;
                        cw.BeginFigure(new Point(x, GetValleTixY(k.High, dh, max)), false, false);
                        cw.LineTo(new Point(x, GetValleTixY(k.Low, dh, max)), true, false);
                        double top = GetValleTixY(System.Math.Max(k.Open, k.Close), dh, max);
                        // The bottom is kept at least one unit below the top, so a bar with open
                        // equal to close still draws a visible body.
                        double bottom = System.Math.Max(GetValleTixY(System.Math.Min(k.Open, k.Close), dh, max), top + 1);
                        // A close equal to the open counts as rising.
                        StreamGeometryContext c = k.Close >= k.Open ? cu : cd;
                        c.BeginFigure(new Point(x - half, top), true, true);
                        c.PolyLineTo(new[] { new Point(x + half, top), new Point(x + half, bottom), new Point(x - half, bottom) }, true, false);
                    }
                }
            }
            // The paths are assigned even when nothing was drawn, so the empty geometries clear
            // the previous candles.
            wickPath.Data = wicks;
            wickPath.Stroke = border;
            upPath.Data = upBars;
            upPath.Fill = up;
            upPath.Stroke = border;
            downPath.Data = downBars;
            downPath.Fill = down;
            downPath.Stroke = border;
        }

        public override void TC_RedrawLastBar(string symbol = null)
        {
            // The whole view is redrawn; the symbol argument is not used to limit the work.
            TC_DrawTech();
        }
    }
}
