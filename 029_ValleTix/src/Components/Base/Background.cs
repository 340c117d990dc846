/*
 * Draws a chart panel's background: a dotted grid of horizontal scale lines and vertical time
 * lines, plus a redraw of the value scale when the range or size changes. TC_SetComponent must run
 * first, because it wires the shared dotted path into its geometry and binds its stroke colour.
 * Each TC_DrawTech call rebuilds the grid lines, then clips the canvas and calls DrawScale. The
 * cached size fields and the main control's old scale values decide whether the scale is redrawn.
 * TC_ClearView resets this state, and TC_Close releases the path objects.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using ValleTix.Controller;

namespace ValleTix.Components.Base
{
    public class Background : BaseControl
    {

        /// <summary>
        /// Last ActualWidth/ActualHeight used for clipping; resetting both to 0 forces the next
        /// TC_DrawTech to re-clip and redraw the scale.
        /// </summary>
        private double old_width = 0;
        private double old_height = 0;

        /// <summary>
        /// A single dotted path is reused for every grid line; each redraw clears and refills its
        /// figure's segments instead of creating new shapes.
        /// </summary>
        Path drawDotPath = new Path();
        PathFigure dotPathFigure = new PathFigure();
        PathGeometry dotPathGeometry = new PathGeometry();

        public Background()
        {
            // Inverted extremes (max at the lowest double, min at the highest) act as "no range
            // yet" starting values.
            TC_viewMax = double.MinValue;
            TC_viewMin = double.MaxValue;

            // The background never takes mouse input, so hits reach whatever lies beneath it.
            this.Tech_Canvas.IsHitTestVisible = false;

            // Caches the rendered panel as a bitmap at scale 1, without ClearType and snapped to
            // device pixels.
            BitmapCache bitmapCache = new BitmapCache();
            bitmapCache.RenderAtScale = 1;
            bitmapCache.EnableClearType = false;
            bitmapCache.SnapsToDevicePixels = true;
            this.CacheMode = bitmapCache;
        }

        public override void TC_SetComponent(string param)
        {
            // Dash pattern 1,5 gives a 1-unit dash followed by a 5-unit gap, relative to stroke
            // thickness, which produces the dotted look.
            DoubleCollection dc = new DoubleCollection();
            dc.Add(1);
            dc.Add(5);
            drawDotPath.StrokeDashArray = dc;
            // The figure and geometry are linked once here; drawGridLine only refills
            // dotPathFigure's segments.
            dotPathGeometry.Figures.Add(dotPathFigure);
            drawDotPath.Data = dotPathGeometry;

            TC_mainCtrl.TC_SetGlobalBinding(drawDotPath, Shape.StrokeProperty, GlobalSettingKey.GridLineColor);
            TC_ScaleInterface.TC_Decimal = DecimalCnt;
        }

        public override void TC_SetTechData(bool refreshData)
        {

        }

        public override void TC_DrawTech()
        {
            //繪製橫向輔助線
            drawGridLine();

            // Both bounds at 0, or max below min, means there is no usable range, so the scale is
            // left as it was.
            if ((TC_scaleMax == 0 && TC_scaleMin == 0) || TC_scaleMax < TC_scaleMin)
            {
                return;
            }

            // A zero-size canvas clears the cached size, so the first real size afterwards counts
            // as a change.
            if (Tech_Canvas.Width == 0 && Tech_Canvas.Height == 0)
            {
                old_width = 0;
                old_height = 0;
                return;
            }

            bool isDrawScale = false;
            if (TC_ScaleInterface.TC_ScaleCount != 0)
            {
                // The scale is only flagged for a redraw when the control's actual size differs
                // from the cached size.
                if (old_height != this.ActualHeight || old_width != this.ActualWidth)
                {
                    old_height = this.ActualHeight;
                    old_width = this.ActualWidth;
                    isDrawScale = true;

                    if (Tech_Canvas != null)
                    {
                        Size panelClip1 = new Size(this.ActualWidth, this.ActualHeight);
                        // The clip extends above the panel by ShiftHeader and below it by
                        // ShiftBottom; e.g. a height of 200 with header 20 and bottom 10 gives a
                        // rect from y=-20 of height 230.
                        panelClip1.Height += TC_mainCtrl.TC_ShiftBottom + TC_mainCtrl.TC_ShiftHeader;
                        RectangleGeometry rg1 = new RectangleGeometry(new System.Windows.Rect(new System.Windows.Point(0, -TC_mainCtrl.TC_ShiftHeader), panelClip1));

                        Tech_Canvas.Clip = rg1;
                    }
                }
            }
            DrawScale(TC_scaleMax, TC_scaleMin, isDrawScale);
        }

        #region 補足線條與grideline
        /// <summary>
        /// Rebuilds every dotted line in one figure: each line is a non-stroked LineSegment that
        /// moves the pen, followed by a stroked one that draws.
        /// </summary>
        public void drawGridLine()
        {
            //清空所有線條
            Tech_Canvas.Children.Clear();
            dotPathFigure.Segments.Clear();

            // With no height yet, the path is not re-added, so the canvas stays empty.
            if (Tech_Canvas.ActualHeight <= 0)
            {
                return;
            }
            dotPathFigure.StartPoint = new Point(0, 1);

            // In container type 2, horizontal lines are only drawn for the normal type; vertical
            // time lines are always drawn.
            if (TC_Container != 2 || TC_mainCtrl.TC_isNormalType)
            {
                // Lines are evenly spaced over Height, including both edges; e.g. Height 200 and
                // ScaleCount 5 give sep 50, with lines at y=0, 50, 100, 150 and 200.
                double sep = Tech_Canvas.Height / (TC_ScaleInterface.TC_ScaleCount - 1);

                for (int i = 0; i < TC_ScaleInterface.TC_ScaleCount; i++)
                {
                    dotPathFigure.Segments.Add(new LineSegment(new Point(0, sep * i), false));
                    dotPathFigure.Segments.Add(new LineSegment(new Point(Tech_Canvas.ActualWidth, sep * i), true));
                }
            }

            double bottom = Tech_Canvas.ActualHeight + TC_mainCtrl.TC_ShiftBottom;
            // Vertical lines start at three quarters of the header shift above the canvas; e.g.
            // ShiftHeader 20 gives drawTop -15.
            double drawTop = -TC_mainCtrl.TC_ShiftHeader * .75;

            // One vertical line is drawn at each x position supplied by the main control.
            foreach (double xScaleleftPadding in TC_mainCtrl.TC_GetXPosList)
            {
                dotPathFigure.Segments.Add(new LineSegment(new Point(xScaleleftPadding, drawTop), false));
                dotPathFigure.Segments.Add(new LineSegment(new Point(xScaleleftPadding, bottom), true));
            }

            Tech_Canvas.Children.Add(drawDotPath);
        }
    
        #endregion

        /// <summary>
        /// Passes the range to the scale interface only when the caller flags a change or max/min
        /// differ from the stored old values, which are then updated.
        /// </summary>
        private void DrawScale(double max, double min, bool isChange)
        {

            if (TC_ScaleInterface.TC_Decimal != DecimalCnt)
            {
                TC_ScaleInterface.TC_Decimal = DecimalCnt;
            }

            if (max != TC_scaleOldMax || min != TC_scaleOldMin)
            {
                TC_scaleOldMax = max;
                TC_scaleOldMin = min;
                isChange = true;
            }
            if (isChange)
            {
                // With both bounds 0, the current TC_scaleMax/TC_scaleMin are passed instead of
                // the arguments.
                if (max == 0 && min == 0)
                {
                    TC_ScaleInterface.TC_DrawScale(TC_scaleMax, TC_scaleMin, TC_ScaleInterface.TC_ScaleCount);
                }
                else
                {
                    TC_ScaleInterface.TC_DrawScale(max, min, TC_ScaleInterface.TC_ScaleCount);
                }
            }
        }

        public override void TC_ClearView(bool IscboMins = false)
        {
            base.TC_ClearView(false);
            // The row's scale max/min are reset to inverted extremes, the same as the view range
            // in the constructor.
            TC_mainCtrl.TC_SetScaleMax(TC_row, double.MinValue);
            TC_mainCtrl.TC_SetScaleMin(TC_row, double.MaxValue);
            old_width = 0;
            old_height = 0;
            Tech_Canvas.Children.Clear();
            dotPathFigure.Segments.Clear();
        }

        public override void TC_Close()
        {
            base.TC_Close();
            dotPathFigure.Segments.Clear();
            // After TC_Close the path objects are null, so drawing or clearing the control again
            // is not possible.
            drawDotPath = null;
            dotPathFigure = null;
            dotPathGeometry = null;
        }
        
    }
}
