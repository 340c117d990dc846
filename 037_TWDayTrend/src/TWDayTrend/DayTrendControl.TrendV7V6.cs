/*
 * Draws the intraday trend chart onto myCanvas from TrendDataList in two styles, with one
 * horizontal pixel per data point, so point k sits at x = k. UpdateTrend_v7 builds closed
 * volume-bar figures for pathVolTrend and a close-price polyline for pathPriceTrend whose
 * horizontal gradient stroke is coloured point by point against ReferencePrice. It also adds
 * translucent polygons that fill the area between the price line and the reference line, starting
 * a new polygon whenever the price crosses from one side to the other. UpdateTrend_v6 builds the
 * same volume bars but draws each point as its own short vertical Path between the close and the
 * reference line. Both methods first take the elements they added on the previous call back off
 * the canvas. They then add hour labels and grid lines, and finally move tbHigh and tbLow. Both
 * read shared scale state (ScaleMaxPrice, ScaleMinPrice, ScaleMaxVol, ReferencePrice,
 * HighPrice/LowPrice and their indexes) that must already be set before the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using TCoreAPI;
using TCoreAPI.PackData;
using TCoreAPI.DataTable;
using TCoreAPI.I420Tools;
using I4Framework;
using TWDayTrend.Properties;
using System.Windows.Markup;

namespace TWDayTrend
{
    /// <summary>
    /// DayTrendControl.xaml 的互動邏輯
    /// </summary>
    public partial class DayTrendControl : UserControl
    {
        /// <summary>
        /// Rebuilds the v7 chart from scratch on each call, so it can be called repeatedly (for
        /// example after new data or a resize) without stacking up old labels, grid lines or fill
        /// polygons.
        /// </summary>
        private void UpdateTrend_v7()
        {
            // Removes the time labels, grid lines and fill polygons added by the previous call and
            // clears their tracking lists, so the lists only ever hold what is currently on the
            // canvas.
            for (int iIdx = 0; iIdx < ScaleTimeList.Count; iIdx++)
            {
                myCanvas.Children.Remove(ScaleTimeList[iIdx]);
            }
            ScaleTimeList.Clear();
            for (int iIdx = 0; iIdx < ScaleTimeLineList.Count; iIdx++)
            {
                myCanvas.Children.Remove(ScaleTimeLineList[iIdx]);
            }
            ScaleTimeLineList.Clear();
            for (int iIdx = 0; iIdx < m_listPolygon.Count; iIdx++)
            {
                myCanvas.Children.Remove(m_listPolygon[iIdx]);
            }
            m_listPolygon.Clear();



            // With no data, the canvas is left empty of labels and polygons. pathVolTrend and
            // pathPriceTrend keep whatever geometry they had before.
            if (TrendDataList.Count <= 0)
                return;

            // long.MinValue marks a price scale that has not been computed yet. Drawing is skipped
            // until both bounds are real.
            if (ScaleMaxPrice == long.MinValue || ScaleMinPrice == long.MinValue)
                return;

            // Reserves the bottom 20 px of the canvas for the time labels, then a 5 px margin
            // above and below the plot. For example, an ActualHeight of 220 gives canvasHeight
            // 200, a price range of 190 and a volume range of 95.
            double canvasHeight = myCanvas.ActualHeight - 20;
            double actualHeight = canvasHeight - 5 - 5;
            // Volume bars may rise at most half the plot height, so they share only the lower half
            // with the price line.
            double actualHeightVol = actualHeight / 2;


            // The common bottom of all volume bars. It is also the y a price equal to
            // ScaleMinPrice maps to (195 in the 220 px example).
            double yBaseLine = canvasHeight - 5;

            // The first point is drawn before the loop so the loop can start at index 1 and
            // compare each Time with its predecessor.
            TrendData tData = TrendDataList[0];
            long timetemp = tData.Time;

            // Time labels are placed 2 px below the plot area, inside the reserved 20 px strip.
            double timeScaleYaxios = canvasHeight + 2;

            PathGeometry pathGeometry = new PathGeometry();
            PathFigureCollection figures = new PathFigureCollection();

            // Each volume bar is a closed two-point figure from the baseline up to its height,
            // which WPF renders as a vertical line. For example, volume equal to ScaleMaxVol gives
            // y = 195 - 95 = 100.
            PathFigure figure = new PathFigure()
            {
                StartPoint = new Point(0, yBaseLine),
                IsClosed = true
            };

            PathSegmentCollection segs = new PathSegmentCollection();

            LineSegment ls = new LineSegment();
            double y = yBaseLine - (actualHeightVol * tData.Volume) / ScaleMaxVol;
            ls.Point = new Point(0, y);
            segs.Add(ls);
            figure.Segments = segs;
            figures.Add(figure);

            PathGeometry pathGeometryGradient = new PathGeometry();
            PathFigureCollection figuresGradient = new PathFigureCollection();
            PathFigure figureGradient = new PathFigure();
            PathSegmentCollection segsGradient = new PathSegmentCollection();



            // The price line's stroke brush runs left to right across the path's bounding box. One
            // stop is appended per point, so stop k sits at offset k / TrendCount. With 4 points
            // the offsets are 0, 0.25, 0.5 and 0.75.
            LinearGradientBrush lbGradient = new LinearGradientBrush();
            lbGradient.StartPoint = new Point(0, 0);
            lbGradient.EndPoint = new Point(1, 0);

            // Price to y mapping used throughout: y = canvasHeight - 5 - actualHeight * (price -
            // ScaleMinPrice) / delta. In the 220 px example, ScaleMinPrice maps to 195,
            // ScaleMaxPrice to 5 and the midpoint to 100.
            long delta = ScaleMaxPrice - ScaleMinPrice;
            double deltay = 0;
            int TrendCount = TrendDataList.Count;

            //參考價
            deltay = ReferencePrice - ScaleMinPrice;
            // The reference line's y is the edge every fill polygon closes against.
            double ReferencePricePathY = canvasHeight - 5 - (actualHeight * deltay) / delta;

            // 當根收盤
            deltay = tData.Close - ScaleMinPrice;
            LineSegment lineSegment = new LineSegment();
            y = canvasHeight - 5 - (actualHeight * deltay) / delta;
            lineSegment.Point = new Point(0, y);
            segsGradient.Add(lineSegment);

            // The price figure starts at the reference level and its first segment goes to the
            // first close, so the drawn line begins with a vertical stroke from the reference
            // price at x = 0.
            figureGradient.StartPoint = new Point(0, ReferencePricePathY);

            // The current fill polygon. Points are appended as the loop walks right, and it is
            // replaced by a new polygon each time the close crosses the reference price.
            Polygon pg = new Polygon();

            pg.StrokeThickness = 0;
            pg.Opacity = 0.1;

            pg.Points = new PointCollection();

            // 动态构建渐变
            LinearGradientBrush pgbrushsStroke = new LinearGradientBrush()
            {
                StartPoint = new Point(0.5, 0),
                EndPoint = new Point(0.5, 1)
            };
            // Placing the polygon at (0, 0) makes its points plain canvas coordinates. Z-index 2
            // sets its stacking against other canvas children.
            myCanvas.Children.Add(pg);
            Canvas.SetLeft(pg, 0);
            Canvas.SetTop(pg, 0);
            Panel.SetZIndex(pg, 2);

            m_listPolygon.Add(pg);

            // Tracks which side of the reference price the current polygon covers. It starts at 1
            // even when the first close is flat, so a first move down is treated as a crossing.
            int iPolygonStatus = 1; //多边形状态   1红色 2绿色

            // Above the reference: the polygon opens with the reference point and the close at x =
            // 0, and the first gradient stop is red.
            if (tData.Close > ReferencePrice)//上涨,用红色 DockQuote_FG_Up
            {

                pg.Fill = Func.GetResource("DockQuote_FG_Up", null) as SolidColorBrush;

                pgbrushsStroke.GradientStops.Add(new GradientStop(Colors.Red, 0));
                pgbrushsStroke.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
                pg.Stroke = pgbrushsStroke;

                var polylinePosition1 = new Point(0, ReferencePricePathY);
                var polylinePosition2 = new Point(0, y);
                pg.Points.Add(polylinePosition1);
                pg.Points.Add(polylinePosition2);

                lbGradient.GradientStops.Add(new GradientStop(Colors.Red, (double)lbGradient.GradientStops.Count / TrendCount)); //开盘当红

                iPolygonStatus = 1;
            }
            else if (tData.Close < ReferencePrice) //下跌 ,用绿色  DockQuote_FG_Down
            {

                // Below the reference: same shape as the up case, with the Down resource fill and
                // a green gradient stop.
                pg.Fill = Func.GetResource("DockQuote_FG_Down", null) as SolidColorBrush;

                pgbrushsStroke.GradientStops.Add(new GradientStop(Colors.Transparent, 0));
                pgbrushsStroke.GradientStops.Add(new GradientStop(Colors.Green, 1));
                pg.Stroke = pgbrushsStroke;

                var polylinePosition1 = new Point(0, ReferencePricePathY);
                var polylinePosition2 = new Point(0, y);
                pg.Points.Add(polylinePosition1);
                pg.Points.Add(polylinePosition2);

                lbGradient.GradientStops.Add(new GradientStop(Colors.Green, (double)lbGradient.GradientStops.Count / TrendCount)); //开盘当绿
                iPolygonStatus = 2;
            }
            else
            {
                // Exactly at the reference: the polygon starts with only the close point, which
                // here lies on the reference line, and a white stop is added.
                pg.Fill = Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush;
                pg.Stroke = Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush;


                var polylinePosition1 = new Point(0, y);
                pg.Points.Add(polylinePosition1);


                lbGradient.GradientStops.Add(new GradientStop(Colors.White, (double)lbGradient.GradientStops.Count / TrendCount)); //开盘当白
            }



            // Walks the remaining points left to right. Each step can add a time label and grid
            // line, a volume bar, a price segment, a polygon point and one gradient stop.
            for (int iIdx = 1; iIdx < TrendDataList.Count; iIdx++)
            {
                tData = TrendDataList[iIdx];

                // 时间变化，只有时间有变化才更新
                if (tData.Time / 10000 != timetemp / 10000)
                {
                    // A label and grid line are added only when Time / 10000 differs from the
                    // previous point's. For example, Times 93000 and 95900 share quotient 9 and
                    // add nothing, while 100000 (quotient 10) adds a label at that x.
                    TextBlock tb = new TextBlock();
                    tb.Foreground = (I4Framework.Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush);
                    tb.FontSize = 10;
                    // The label's left edge is the point's x index. Its text is the hour and
                    // minute of Date/Time after UtcToLocal, zero padded as HH:mm.
                    Canvas.SetLeft(tb, iIdx);
                    Canvas.SetTop(tb, timeScaleYaxios);
                    DateTime dt = UtcToLocal(tData.Date, tData.Time);
                    tb.Text = string.Format("{0:00}:{1:00}", dt.Hour, dt.Minute);

                    ScaleTimeList.Add(tb);
                    myCanvas.Children.Add(tb);

                    // The grid line spans from the top of the canvas down to the label row at the
                    // same x.
                    var line = new Line()
                    {
                        X1 = iIdx,
                        X2 = iIdx,
                        Y1 = 0,
                        Y2 = timeScaleYaxios,
                        Stroke = new SolidColorBrush(Color.FromRgb(30, 30, 30)),
                        StrokeThickness = 1
                    };
                    ScaleTimeLineList.Add(line);
                    myCanvas.Children.Add(line);
                }

                // Updated on every point, not only when a label is drawn, so the next comparison
                // is always against the immediately preceding point.
                timetemp = tData.Time;



                // Points with zero or negative volume get no bar. The x positions of the other
                // bars are unaffected because x is the index.
                if (tData.Volume > 0)
                {
                    figure = new PathFigure();
                    segs = new PathSegmentCollection();
                    figure.StartPoint = new Point(iIdx, yBaseLine);                 //起点
                    figure.IsClosed = true;

                    ls = new LineSegment();
                    y = yBaseLine - (actualHeightVol * tData.Volume) / ScaleMaxVol;
                    ls.Point = new Point(iIdx, y);
                    segs.Add(ls);

                    figure.Segments = segs;

                    figures.Add(figure);
                }


                // Reuses the shared price mapping. The resulting y is also used for the polygon
                // point below.
                deltay = tData.Close - ScaleMinPrice;

                //收盤
                y = canvasHeight - 5 - (actualHeight * deltay) / delta;
                lineSegment = new LineSegment();
                lineSegment.Point = new Point(iIdx, y);
                segsGradient.Add(lineSegment);

                // Each step appends exactly one gradient stop, whichever branch runs, which keeps
                // stop k aligned with point k.
                if (tData.Close > ReferencePrice)
                {
                    // Still on the same side, or coming from flat: the close simply extends the
                    // current polygon.
                    if (iPolygonStatus != 2)
                    {
                        var polylinePosition = new Point(iIdx, y);
                        pg.Points.Add(polylinePosition);
                    }
                    else
                    {
                        // Crossing from below to above: the old polygon is closed on the reference
                        // line at this x, and a new red-side polygon starts at the same x with the
                        // reference point and the close.
                        var polylinePosition1 = new Point(iIdx, ReferencePricePathY);
                        pg.Points.Add(polylinePosition1);

                        //重新建立一个多边形
                        pg = new Polygon();
                        // Polygons started at a crossing use opacity 0.15, slightly stronger than
                        // the 0.1 of the first polygon.
                        pg.StrokeThickness = 0;
                        pg.Opacity = 0.15;

                        pg.Points = new PointCollection();
                        // 动态构建渐变
                        pgbrushsStroke = new LinearGradientBrush()
                        {
                            StartPoint = new Point(0.5, 0),
                            EndPoint = new Point(0.5, 1)
                        };

                        // The new polygon is tracked in m_listPolygon so the next call can remove
                        // it.
                        pg.Fill = Func.GetResource("DockQuote_FG_Up", null) as SolidColorBrush;
                        pg.Stroke = pgbrushsStroke;
                        pgbrushsStroke.GradientStops.Add(new GradientStop(Colors.Transparent, 0));
                        pgbrushsStroke.GradientStops.Add(new GradientStop(Colors.Red, 1));
                        myCanvas.Children.Add(pg);
                        Canvas.SetLeft(pg, 0);
                        Canvas.SetTop(pg, 0);
                        Panel.SetZIndex(pg, 2);
                        m_listPolygon.Add(pg);

                        var polylinePosition2 = new Point(iIdx, ReferencePricePathY);
                        var polylinePosition3 = new Point(iIdx, y);
                        pg.Points.Add(polylinePosition2);
                        pg.Points.Add(polylinePosition3);
                    }

                    lbGradient.GradientStops.Add(new GradientStop(Colors.Red, (double)lbGradient.GradientStops.Count / TrendCount));
                    iPolygonStatus = 1;
                }
                else if (tData.Close < ReferencePrice)
                {
                    // Mirror of the up case: stay in the current polygon unless the previous side
                    // was up (status 1).
                    if (iPolygonStatus != 1)
                    {
                        var polylinePosition = new Point(iIdx, y);
                        pg.Points.Add(polylinePosition);
                    }
                    else
                    {
                        // Crossing from above to below: closes the current polygon on the
                        // reference line, then starts a green-side polygon at the same x.
                        var polylinePosition = new Point(iIdx, ReferencePricePathY);
                        pg.Points.Add(polylinePosition);

                        // 动态构建渐变
                        pgbrushsStroke = new LinearGradientBrush()
                        {
                            StartPoint = new Point(0.5, 1),
                            EndPoint = new Point(0.5, 0)
                        };

                        pgbrushsStroke.GradientStops.Add(new GradientStop(Colors.Transparent, 0));
                        pgbrushsStroke.GradientStops.Add(new GradientStop(Colors.Green, 1));




                        // From here the green-side polygon is created, styled, added to the canvas
                        // and tracked, exactly like the red-side one.
                        pg = new Polygon();

                        pg.StrokeThickness = 0;
                        pg.Opacity = 0.15;
                        pg.Points = new PointCollection();
                        pg.Fill = Func.GetResource("DockQuote_FG_Down", null) as SolidColorBrush;
                        pg.Stroke = pgbrushsStroke;
                        myCanvas.Children.Add(pg);
                        Canvas.SetLeft(pg, 0);
                        Canvas.SetTop(pg, 0);
                        Panel.SetZIndex(pg, 2);
                        m_listPolygon.Add(pg);

                        var polylinePosition2 = new Point(iIdx, ReferencePricePathY);
                        var polylinePosition3 = new Point(iIdx, y);
                        pg.Points.Add(polylinePosition2);
                        pg.Points.Add(polylinePosition3);
                    }

                    // Records that the current polygon now covers the down side.
                    lbGradient.GradientStops.Add(new GradientStop(Colors.Green, (double)lbGradient.GradientStops.Count / TrendCount));
                    iPolygonStatus = 2; //绿色
                }

                else
                {
                    // A close equal to the reference extends whichever polygon is current and
                    // leaves iPolygonStatus unchanged, so a later crossing is judged against the
                    // last non-flat side.
                    var polylinePosition = new Point(iIdx, y);
                    pg.Points.Add(polylinePosition);
                    lbGradient.GradientStops.Add(new GradientStop(Colors.White, (double)lbGradient.GradientStops.Count / TrendCount));
                }
            }

            // Drops the last polygon back to the reference line at the last x, so its outline
            // closes along the reference line rather than cutting diagonally back to its start.
            Point PolylineSpacePosition = new Point(TrendCount - 1, ReferencePricePathY);
            pg.Points.Add(PolylineSpacePosition);

            #region 描画最大最小值
            //描画最大最小值
            if (HighPriceIdx >= 0)
            {
                // Keeps the high label inside the canvas: if the high's x plus the label width
                // would overflow the right edge, the label is pinned to the edge. Otherwise it
                // sits 2 px to the right of the point.
                if (HighPriceIdx > myCanvas.ActualWidth - tbHigh.ActualWidth)
                {
                    Canvas.SetLeft(tbHigh, (myCanvas.ActualWidth - tbHigh.ActualWidth));
                }
                else
                {
                    Canvas.SetLeft(tbHigh, HighPriceIdx + 2);
                }
                deltay = HighPrice - ScaleMinPrice;
                // The label's height is subtracted so its bottom edge rests on the high price's y.
                y = canvasHeight - 5 - (actualHeight * deltay) / delta - tbHigh.ActualHeight;
                // Clamps the label vertically to between the top of the canvas and the label row's
                // top.
                if (y < 0)
                {
                    y = 0;
                }
                else if (y > (canvasHeight - tbHigh.ActualHeight))
                {
                    y = (canvasHeight - tbHigh.ActualHeight);
                }
                Canvas.SetTop(tbHigh, y);
            }


            if (LowPriceIdx >= 0)
            {
                // Same horizontal clamping for the low label as for the high label.
                if (LowPriceIdx > myCanvas.ActualWidth - tbLow.ActualWidth)
                {
                    Canvas.SetLeft(tbLow, (myCanvas.ActualWidth - tbLow.ActualWidth));
                }
                else
                {
                    Canvas.SetLeft(tbLow, LowPriceIdx + 2);
                }
                deltay = LowPrice - ScaleMinPrice;
                // The low label's top is placed 2 px below the low price's y, then clamped the
                // same way as the high label.
                y = canvasHeight - 5 - (actualHeight * deltay) / delta + 2;
                if (y < 0)
                {
                    y = 0;
                }
                else if (y > (canvasHeight - tbLow.ActualHeight))
                {
                    y = (canvasHeight - tbLow.ActualHeight);
                }
                Canvas.SetTop(tbLow, y);
            }
            #endregion


            // Assigning a new geometry replaces the whole previous volume drawing in pathVolTrend.
            pathGeometry.Figures = figures;
            pathVolTrend.Data = pathGeometry;



            // The price figure and its segments are attached only now, after every segment and
            // gradient stop has been added.
            figureGradient.Segments = segsGradient;
            figuresGradient.Add(figureGradient);
            pathGeometryGradient.Figures = figuresGradient;
            pathPriceTrend.Data = pathGeometryGradient;
            // The per-point gradient becomes the price line's stroke, so each stretch of the line
            // takes the colour of its points relative to the reference price.
            pathPriceTrend.Stroke = lbGradient;
        }

        /// <summary>
        /// Older rendering style: draws the same volume bars and time scale as v7, but marks each
        /// close as a separate vertical Path to the reference line instead of a line with fill
        /// polygons.
        /// </summary>
        private void UpdateTrend_v6()
        {
            // Removes the previous call's time labels and grid lines, the same way as v7.
            for (int iIdx = 0; iIdx < ScaleTimeList.Count; iIdx++)
            {
                myCanvas.Children.Remove(ScaleTimeList[iIdx]);
            }
            ScaleTimeList.Clear();
            for (int iIdx = 0; iIdx < ScaleTimeLineList.Count; iIdx++)
            {
                myCanvas.Children.Remove(ScaleTimeLineList[iIdx]);
            }
            ScaleTimeLineList.Clear();

            // Removes a run of m_listKbar.Count canvas children starting at the index of the first
            // tracked path. If that path is not in the canvas, nothing is removed but the list is
            // still cleared.
            if (m_listKbar.Count > 0)
            {
                // IndexOf returns -1 when the element is absent, which the following check guards
                // against.
                int ss = myCanvas.Children.IndexOf(m_listKbar[0]);
                if (ss > -1)
                {
                    myCanvas.Children.RemoveRange(ss, m_listKbar.Count);
                }
                m_listKbar.Clear();
            }

            // Same early exits as v7: no data, or a price scale not computed yet.
            if(TrendDataList.Count <= 0)
                return;

            if (ScaleMaxPrice == long.MinValue || ScaleMinPrice == long.MinValue)
                return;

            // Uses the same layout constants as v7: a 20 px label strip, 5 px margins and volume
            // limited to half the plot height.
            double canvasHeight = myCanvas.ActualHeight - 20;
            double actualHeight = canvasHeight - 5 - 5;
            double actualHeightVol = actualHeight / 2;

            double yBaseLine = canvasHeight - 5;

            TrendData tData = TrendDataList[0];
            long timetemp = tData.Time;

            double timeScaleYaxios = canvasHeight + 2;

            PathGeometry pathGeometry = new PathGeometry();
            PathFigureCollection figures = new PathFigureCollection();


            // The first volume bar, built the same way as in v7 before the loop starts at index 1.
            PathFigure figure = new PathFigure()
            {
                StartPoint = new Point(0, yBaseLine),
                IsClosed = true
            };

            PathSegmentCollection segs = new PathSegmentCollection();

            LineSegment ls = new LineSegment();
            double y = yBaseLine - (actualHeightVol * tData.Volume) / ScaleMaxVol;
            ls.Point = new Point(0, y);
            segs.Add(ls);

            figure.Segments = segs;

            figures.Add(figure);

            // Reference price mapped with the shared formula. Every marker below runs between this
            // y and a close.
            long delta = ScaleMaxPrice - ScaleMinPrice;
            double deltay = ReferencePrice - ScaleMinPrice;

            double ReferencePricePathY = canvasHeight - 5 - (actualHeight * deltay) / delta;


            // The marker for the first point. It has its own Path and brush and is tracked in
            // m_listKbar for removal on the next call.
            Path KLINePath = new Path();
            KLINePath.StrokeThickness = 1;
            Panel.SetZIndex(KLINePath, 2);

            PathGeometry klinePathGeometry = new PathGeometry();
            PathFigureCollection klinefigures = new PathFigureCollection();
            PathFigure klinefigure = new PathFigure();
            PathSegmentCollection klineSegs = new PathSegmentCollection();


            // Both stops of this first brush are WhiteSmoke, so the first marker is a single solid
            // colour whichever branch runs.
            LinearGradientBrush klinelbGradient = new LinearGradientBrush();
            klinelbGradient.StartPoint = new Point(1, 0);
            klinelbGradient.EndPoint = new Point(0, 0);

            // Above the reference: the segment runs from the close down to the reference line.
            if (tData.Close > ReferencePrice)
            {

                deltay = tData.Close - ScaleMinPrice;
                y = canvasHeight - 5 - (actualHeight * deltay) / delta;
                klinefigure.StartPoint = new Point(0, y);
                klinelbGradient.GradientStops.Add(new GradientStop(Colors.WhiteSmoke, 0.0f));

                ls = new LineSegment();
                ls.Point = new Point(0, ReferencePricePathY);
                klineSegs.Add(ls);

                klinelbGradient.GradientStops.Add(new GradientStop(Colors.WhiteSmoke, 1.0f));

            }
            else if (tData.Close < ReferencePrice)
            {
                // Below the reference: the segment runs from the reference line down to the close.
                klinefigure.StartPoint = new Point(0, ReferencePricePathY);
                klinelbGradient.GradientStops.Add(new GradientStop(Colors.WhiteSmoke, 0.0f));

                deltay = tData.Close - ScaleMinPrice;
                y = canvasHeight - 5 - (actualHeight * deltay) / delta;
                ls = new LineSegment();
                ls.Point = new Point(0, y);
                klineSegs.Add(ls);
                klinelbGradient.GradientStops.Add(new GradientStop(Colors.WhiteSmoke, 1.0f));
            }
            else
            {
                // Exactly at the reference: start and end are the same point on the reference
                // line, giving a zero-length segment.
                klinefigure.StartPoint = new Point(0, ReferencePricePathY);
                klinelbGradient.GradientStops.Add(new GradientStop(Colors.WhiteSmoke, 0.0f));
                ls = new LineSegment();
                ls.Point = new Point(0,ReferencePricePathY);
                klineSegs.Add(ls);
                klinelbGradient.GradientStops.Add(new GradientStop(Colors.WhiteSmoke, 1.0f));
            }

            // The finished geometry and brush are attached before the path is added to the canvas.
            klinefigure.Segments = klineSegs;
            klinefigures.Add(klinefigure);
            klinePathGeometry.Figures = klinefigures;
            KLINePath.Data = klinePathGeometry;
            KLINePath.Stroke = klinelbGradient;
            myCanvas.Children.Add(KLINePath);
            m_listKbar.Add(KLINePath);

            // For each later point: an optional time label and grid line, an optional volume bar,
            // and one marker path.
            for (int iIdx = 1; iIdx < TrendDataList.Count; iIdx++)
            {
                tData = TrendDataList[iIdx];

                // 时间变化，只有时间有变化才更新
                if (tData.Time / 10000 != timetemp / 10000)
                {
                    // Label and grid line rule as in v7: added only when Time / 10000 changes from
                    // the previous point's.
                    TextBlock tb = new TextBlock();
                    tb.Foreground = (I4Framework.Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush);
                    tb.FontSize = 10;
                    Canvas.SetLeft(tb, iIdx);
                    Canvas.SetTop(tb, timeScaleYaxios);
                    DateTime dt = UtcToLocal(tData.Date, tData.Time);
                    tb.Text = string.Format("{0:00}:{1:00}", dt.Hour, dt.Minute);

                    ScaleTimeList.Add(tb);
                    myCanvas.Children.Add(tb);

                    var line = new Line()
                    {
                        X1 = iIdx,
                        X2 = iIdx,
                        Y1 = 0,
                        Y2 = timeScaleYaxios,
                        Stroke = new SolidColorBrush(Color.FromRgb(30, 30, 30)),
                        StrokeThickness = 1
                    };
                    ScaleTimeLineList.Add(line);
                    myCanvas.Children.Add(line);
                }

                timetemp = tData.Time;

                // Bars are skipped for non-positive volume, as in v7.
                if (tData.Volume > 0)
                {
                    figure = new PathFigure();
                    segs = new PathSegmentCollection();
                    figure.StartPoint = new Point(iIdx, yBaseLine);                 //起点
                    figure.IsClosed = true;

                    ls = new LineSegment();
                    y = yBaseLine - (actualHeightVol * tData.Volume) / ScaleMaxVol;
                    ls.Point = new Point(iIdx, y);
                    segs.Add(ls);

                    figure.Segments = segs;

                    figures.Add(figure);



                }


                // Each point gets its own Path object, so the number of canvas children grows with
                // the number of points.
                Path pathKline = new Path();
                pathKline.StrokeThickness = 1;
                Panel.SetZIndex(pathKline, 2);
                PathGeometry pathGeometryKline = new PathGeometry();
                PathFigureCollection figuresKline = new PathFigureCollection();
                PathFigure figureKline = new PathFigure();
                PathSegmentCollection segsKline = new PathSegmentCollection();


                // The brush runs from the top-right to the bottom-left of the marker's bounding
                // box, relative to that box.
                LinearGradientBrush lbGradient = new LinearGradientBrush();
                lbGradient.StartPoint = new Point(1, 0);
                lbGradient.EndPoint = new Point(0, 1);

                // Up marker: starts at the close, ends at the reference line, with WhiteSmoke at
                // offset 0 and Black at offset 1.
                if (tData.Close > ReferencePrice)
                {

                    deltay = tData.Close - ScaleMinPrice;
                    y = canvasHeight - 5 - (actualHeight * deltay) / delta;
                    figureKline.StartPoint = new Point(iIdx, y);
                    lbGradient.GradientStops.Add(new GradientStop(Colors.WhiteSmoke, 0.0f));

                    ls = new LineSegment();
                    ls.Point = new Point(iIdx, ReferencePricePathY);
                    segsKline.Add(ls);

                    lbGradient.GradientStops.Add(new GradientStop(Colors.Black, 1.0f));

                }
                else if (tData.Close < ReferencePrice)
                {
                    // Down marker: starts at the reference line, ends at the close, with Black at
                    // offset 0 and WhiteSmoke at offset 1.
                    figureKline.StartPoint = new Point(iIdx, ReferencePricePathY);
                    lbGradient.GradientStops.Add(new GradientStop(Colors.Black, 0.0f));

                    deltay = tData.Close - ScaleMinPrice;
                    y = canvasHeight - 5 - (actualHeight * deltay) / delta;
                    ls = new LineSegment();
                    ls.Point = new Point(iIdx, y);
                    segsKline.Add(ls);
                    lbGradient.GradientStops.Add(new GradientStop(Colors.WhiteSmoke, 1.0f));
                }
                else
                {
                    // Flat marker: both ends are placed at x = 0 on the reference line, with
                    // WhiteSmoke stops only.
                    figureKline.StartPoint = new Point(0, ReferencePricePathY);
                    lbGradient.GradientStops.Add(new GradientStop(Colors.WhiteSmoke, 0.0f));
                    ls = new LineSegment();
                    ls.Point = new Point(0, ReferencePricePathY);
                    segsKline.Add(ls);
                    lbGradient.GradientStops.Add(new GradientStop(Colors.WhiteSmoke, 1.0f));
                }




                // Attaches the geometry and brush, then the path is added to the canvas and
                // tracked in m_listKbar.
                figureKline.Segments = segsKline;
                figuresKline.Add(figureKline);
                pathGeometryKline.Figures = figuresKline;
                pathKline.Data = pathGeometryKline;
                pathKline.Stroke = lbGradient;

                myCanvas.Children.Add(pathKline);
                m_listKbar.Add(pathKline);
            }

            #region 描画最大最小值
            //描画最大最小值
            if (HighPriceIdx >= 0)
            {
                // High and low labels use the same placement and clamping as in v7.
                if (HighPriceIdx > myCanvas.ActualWidth - tbHigh.ActualWidth)
                {
                    Canvas.SetLeft(tbHigh, (myCanvas.ActualWidth - tbHigh.ActualWidth));
                }
                else
                {
                    Canvas.SetLeft(tbHigh, HighPriceIdx + 2);
                }
                // The high label's bottom rests on the high price's y, clamped to the area above
                // the label row.
                deltay = HighPrice - ScaleMinPrice;
                y = canvasHeight - 5 - (actualHeight * deltay) / delta - tbHigh.ActualHeight;
                if (y < 0)
                {
                    y = 0;
                }
                else if (y > (canvasHeight - tbHigh.ActualHeight))
                {
                    y = (canvasHeight - tbHigh.ActualHeight);
                }
                Canvas.SetTop(tbHigh, y);
            }


            // The low label sits 2 px below the low price's y, clamped the same way.
            if (LowPriceIdx >= 0)
            {
                if (LowPriceIdx > myCanvas.ActualWidth - tbLow.ActualWidth)
                {
                    Canvas.SetLeft(tbLow, (myCanvas.ActualWidth - tbLow.ActualWidth));
                }
                else
                {
                    Canvas.SetLeft(tbLow, LowPriceIdx + 2);
                }
                deltay = LowPrice - ScaleMinPrice;
                y = canvasHeight - 5 - (actualHeight * deltay) / delta + 2;
                if (y < 0)
                {
                    y = 0;
                }
                else if (y > (canvasHeight - tbLow.ActualHeight))
                {
                    y = (canvasHeight - tbLow.ActualHeight);
                }
                Canvas.SetTop(tbLow, y);
            }
            #endregion


            // Replaces pathVolTrend's geometry with this call's volume bars. pathPriceTrend is not
            // touched here.
            pathGeometry.Figures = figures;
            pathVolTrend.Data = pathGeometry;
        }
    }
}
