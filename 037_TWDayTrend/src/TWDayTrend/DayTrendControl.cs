/*
 * Redraws an intraday trend chart on myCanvas from TrendDataList, one horizontal pixel per entry,
 * with x equal to the entry's index. Each method first takes the previous hour labels and grid
 * lines off the canvas. It then draws only when data exists and the price scale is set. Prices map
 * linearly between the scale bounds inside a 5-pixel margin. Volumes are drawn as vertical strokes
 * in pathVolTrend using the lower half of that height. Both methods read shared state set
 * elsewhere: the scale fields, ReferencePrice, HighPrice/LowPrice with their indices, and the
 * canvas's laid-out ActualHeight and ActualWidth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using System.Timers;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;



using SciChart.Charting;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Model.DataSeries;

using T_E;
using T_Q;

using T_API;
using T_Define;
using I4Framework;
using System.Windows.Automation.Peers;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;


namespace TWDayTrend
{
    /// <summary>
    /// DayTrendControl.xaml 的互動邏輯
    /// </summary>
    public partial class DayTrendControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Draws the price as separate Line shapes, each tracked in m_listLine so the next call can
        /// remove it. The first entry gets only its High-Low stroke at x=0. Each later entry gets a
        /// connector from the previous close to its own open, then a High-Low stroke at x=i. Every
        /// stroke takes the up, down or par brush by comparing the entry's Close with
        /// ReferencePrice.
        /// </summary>
        private void UpdateTrend_v5()
        {
            // Hour labels and grid lines are removed before the price lines, because the loop
            // below adds them to the canvas in between the price lines.
            for (int i = 0; i < ScaleTimeList.Count; i++)
            {
                myCanvas.Children.Remove(ScaleTimeList[i]);
            }
            ScaleTimeList.Clear();

            for (int i = 0; i < ScaleTimeLineList.Count; i++)
            {
                myCanvas.Children.Remove(ScaleTimeLineList[i]);
            }
            ScaleTimeLineList.Clear();

            if (m_listLine.Count > 0)
            {
                // RemoveRange treats the price lines as one contiguous run of children starting at
                // the first tracked line. That holds only once the interleaved labels and grid
                // lines above are gone.
                int idx = myCanvas.Children.IndexOf(m_listLine[0]);
                if (idx > -1)
                {
                    myCanvas.Children.RemoveRange(idx, m_listLine.Count);                    
                }
                // The list is cleared even when idx is -1, so this redraw starts tracking from
                // empty.
                m_listLine.Clear();
            }            

            // Int64.MinValue marks an unset scale bound. With no data or an unset bound nothing is
            // drawn, and pathVolTrend, tbHigh and tbLow keep what they showed before.
            if (TrendDataList.Count > 0 && ScaleMaxPrice != System.Int64.MinValue && ScaleMinPrice != System.Int64.MinValue)
            {
                // The bottom 20 pixels are left for time labels, and hh is the plot height inside
                // 5-pixel top and bottom margins. Example: ActualHeight 220 gives h=200, hh=190,
                // hhh=95 and Y0=195.
                double h = this.myCanvas.ActualHeight - 20;
                double hh = h - 5 - 5;
                double hhh = hh / 2;

                double Y0 = h - 5;

                // The first entry is handled before the loop because it has no previous close to
                // connect from.
                TrendData td = TrendDataList[0];
                // NowTime holds the previous entry's time, for detecting a change of hour.
                System.Int64 NowTime = td.Time;

                //時間擺放與Y軸
                double Y = h + 2;

                PathGeometry pg = new PathGeometry();
                PathFigureCollection pfc = new PathFigureCollection();

                //成交量
                PathFigure pf = new PathFigure();
                // Each volume bar is a closed two-point figure, a vertical stroke from the
                // baseline Y0 up to its height. This first bar is added even when its volume is 0.
                pf.StartPoint = new System.Windows.Point(0, Y0);
                pf.IsClosed = true;
                PathSegmentCollection psc = new PathSegmentCollection();
                LineSegment ls = new LineSegment();
                // Volume fills at most half the plot height. With hhh=95 and Volume equal to
                // ScaleMaxVol, y = 195 - 95 = 100. With half of ScaleMaxVol, y = 147.5.
                double y = Y0 - hhh * (td.Volume) / ScaleMaxVol;
                ls.Point = new System.Windows.Point(0, y);
                psc.Add(ls);
                pf.Segments = psc;
                pfc.Add(pf);

                //價格
                System.Int64 priceRange = ScaleMaxPrice - ScaleMinPrice;
                double priceVal = 0;

                priceVal = td.High - ScaleMinPrice;
                Line li = new Line();
                // A price maps to y = h - 5 - hh * (price - ScaleMinPrice) / priceRange. With
                // h=200, ScaleMinPrice gives 195, ScaleMaxPrice gives 5, and the midpoint gives
                // 100.
                y = h - 5 - hh * (double)priceVal / (double)priceRange;
                li.X1 = 0;
                li.Y1 = y;

                priceVal = td.Low - ScaleMinPrice;
                y = h - 5 - hh * (double)priceVal / (double)priceRange;
                li.X2 = 0;
                li.Y2 = y;
                li.StrokeThickness = 1;
                // The colour depends only on Close against ReferencePrice, not on High or Low.
                if (td.Close > ReferencePrice) { li.Stroke = Func.GetResource("DockQuote_FG_Up", null) as SolidColorBrush; }
                else if (td.Close < ReferencePrice) { li.Stroke = Func.GetResource("DockQuote_FG_Down", null) as SolidColorBrush; }
                else { li.Stroke = Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush; }
                this.myCanvas.Children.Add(li);
                // Tracked so the next redraw can remove this line from the canvas.
                m_listLine.Add(li);
                
                System.Int64 lastPrice = td.Close;                

                // The loop index doubles as the x coordinate, so the chart is as wide in pixels as
                // TrendDataList is long.
                for (int i = 1; i < TrendDataList.Count; i++)//跳過第0個
                {
                    td = TrendDataList[i];

                    #region 時間擺放與坐標線
                    // The hour is the time value integer-divided by 10000. For example, 95959 then
                    // 100000 gives 9 then 10, so a label is placed. The first entry never gets a
                    // label because the loop starts at 1.
                    if (td.Time / 10000 != NowTime / 10000)//一小時檢查一次
                    {
                        TextBlock t = new TextBlock();
                        t.Foreground = Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush;
                        t.FontSize = 10;

                        Canvas.SetLeft(t, i);
                        Canvas.SetTop(t, Y);
                        // The label text comes from the UtcToLocal conversion of Date and Time,
                        // shown as HH:mm.
                        DateTime dt = UtcToLocal(td.Date, td.Time);
                        t.Text = string.Format("{0:00}:{1:00}", dt.Hour, dt.Minute);
                        ScaleTimeList.Add(t);
                        this.myCanvas.Children.Add(t);

                        // A vertical grid line at the same x runs from the canvas top down to the
                        // label's top edge Y.
                        Line l = new Line();
                        l.X1 = i;
                        l.X2 = l.X1;
                        l.Y1 = 0;
                        l.Y2 = Y;

                        l.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 30));
                        l.StrokeThickness = 1;
                        ScaleTimeLineList.Add(l);
                        this.myCanvas.Children.Add(l);
                    }

                    // Updated on every entry, so each comparison is against the immediately
                    // preceding entry, not the last labelled one.
                    NowTime = td.Time;
                    #endregion

                    // Entries with zero or negative volume add no bar, leaving a gap at that x.
                    if (td.Volume > 0)
                    {
                        pf = new PathFigure();
                        psc = new PathSegmentCollection();
                        pf.StartPoint = new System.Windows.Point(i, Y0);
                        pf.IsClosed = true;
                        ls = new LineSegment();

                        y = Y0 - hhh * (td.Volume) / ScaleMaxVol;
                        ls.Point = new System.Windows.Point(i, y);
                        psc.Add(ls);
                        pf.Segments = psc;
                        pfc.Add(pf);
                    }

                    // The connector runs from the previous close at x=i-1 to this entry's open at
                    // x=i. It is coloured by this entry's Close, not the previous one.
                    priceVal = lastPrice - ScaleMinPrice;
                    li = new Line();
                    y = h - 5 - hh * (double)priceVal / (double)priceRange;
                    li.X1 = i - 1;
                    li.Y1 = y;

                    priceVal = td.Open - ScaleMinPrice;
                    y = h - 5 - hh * (double)priceVal / (double)priceRange;
                    li.X2 = i;
                    li.Y2 = y;
                    li.StrokeThickness = 1;
                    if (td.Close > ReferencePrice) { li.Stroke = Func.GetResource("DockQuote_FG_Up", null) as SolidColorBrush; }
                    else if (td.Close < ReferencePrice) { li.Stroke = Func.GetResource("DockQuote_FG_Down", null) as SolidColorBrush; }
                    else { li.Stroke = Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush; }
                    this.myCanvas.Children.Add(li);
                    m_listLine.Add(li);

                    // The High-Low stroke for this entry sits at x=i, starting where the connector
                    // ended.
                    priceVal = td.High - ScaleMinPrice;
                    li = new Line();
                    y = h - 5 - hh * (double)priceVal / (double)priceRange;
                    li.X1 = i;
                    li.Y1 = y;

                    priceVal = td.Low - ScaleMinPrice;
                    y = h - 5 - hh * (double)priceVal / (double)priceRange;
                    li.X2 = i;
                    li.Y2 = y;
                    li.StrokeThickness = 1;
                    if (td.Close > ReferencePrice) { li.Stroke = Func.GetResource("DockQuote_FG_Up", null) as SolidColorBrush; }
                    else if (td.Close < ReferencePrice) { li.Stroke = Func.GetResource("DockQuote_FG_Down", null) as SolidColorBrush; }
                    else { li.Stroke = Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush; }
                    this.myCanvas.Children.Add(li);
                    m_listLine.Add(li);
                    
                    // Kept for the next entry's connector.
                    lastPrice = td.Close;
                }

                //最高最低價的數值擺放
                if (HighPriceIdx >= 0)
                {
                    // The high label sits 2 pixels right of the high's x. When it would pass the
                    // canvas's right edge, it is pinned against that edge instead.
                    if (HighPriceIdx > this.myCanvas.ActualWidth - this.tbHigh.ActualWidth) { Canvas.SetLeft(tbHigh, this.myCanvas.ActualWidth - tbHigh.ActualWidth); }
                    else { Canvas.SetLeft(tbHigh, HighPriceIdx + 2); }

                    priceVal = HighPrice - ScaleMinPrice;
                    // Subtracting the label's height places its bottom edge on the high point.
                    y = h - 5 - hh * (double)priceVal / (double)priceRange - tbHigh.ActualHeight;
                    // The label is clamped so it stays between the top and h. Example: a high at
                    // y=5 with a 14-pixel label gives -9, which is set to 0.
                    if (y < 0) { y = 0; }
                    else if (y > h - tbHigh.ActualHeight) { y = h - tbHigh.ActualHeight; }
                    Canvas.SetTop(tbHigh, y);
                }
                if (LowPriceIdx >= 0)
                {
                    // Same horizontal placement rule as the high label, using tbLow's width.
                    if (LowPriceIdx > this.myCanvas.ActualWidth - this.tbLow.ActualWidth) { Canvas.SetLeft(tbLow, this.myCanvas.ActualWidth - tbLow.ActualWidth); }
                    else { Canvas.SetLeft(tbLow, LowPriceIdx + 2); }

                    priceVal = LowPrice - ScaleMinPrice;
                    // The low label's top edge sits 2 pixels below the low point, with the same
                    // clamping.
                    y = h - 5 - hh * (double)priceVal / (double)priceRange + 2;
                    if (y < 0) { y = 0; }
                    else if (y > h - tbLow.ActualHeight) { y = h - tbLow.ActualHeight; }
                    Canvas.SetTop(tbLow, y);
                }

                // All volume figures are assigned at once, replacing whatever geometry
                // pathVolTrend held before.
                pg.Figures = pfc;
                pathVolTrend.Data = pg;
            }
        }

        /// <summary>
        /// Draws the price as one continuous polyline in pathPriceTrend instead of separate shapes.
        /// It leaves m_listLine alone, since assigning new geometry replaces the old drawing. The
        /// stroke is a horizontal gradient with one stop per price vertex: red above
        /// ReferencePrice, green below, white when equal. Unlike UpdateTrend_v5, it ignores Open.
        /// </summary>
        private void UpdateTrend_v4()
        {
            // Only the labels and grid lines need removing here, because the price and volume
            // paths are overwritten by new geometry below.
            for (int i = 0; i < ScaleTimeList.Count; i++)
            {
                myCanvas.Children.Remove(ScaleTimeList[i]);
            }
            ScaleTimeList.Clear();

            for (int i = 0; i < ScaleTimeLineList.Count; i++)
            {
                myCanvas.Children.Remove(ScaleTimeLineList[i]);
            }
            ScaleTimeLineList.Clear();

            if (TrendDataList.Count > 0 && ScaleMaxPrice != System.Int64.MinValue && ScaleMinPrice != System.Int64.MinValue)
            {
                double h = this.myCanvas.ActualHeight - 20;
                double hh = h - 5 - 5;
                double hhh = hh / 2;

                double Y0 = h - 5;

                TrendData td = TrendDataList[0];
                System.Int64 NowTime = td.Time;

                //時間擺放與Y軸
                double Y = h + 2;

                PathGeometry pg = new PathGeometry();
                PathFigureCollection pfc = new PathFigureCollection();

                //成交量
                PathFigure pf = new PathFigure();
                pf.StartPoint = new System.Windows.Point(0, Y0);
                pf.IsClosed = true;
                PathSegmentCollection psc = new PathSegmentCollection();
                LineSegment ls = new LineSegment();
                double y = Y0 - hhh * (td.Volume) / ScaleMaxVol;
                ls.Point = new System.Windows.Point(0, y);
                psc.Add(ls);
                pf.Segments = psc;
                pfc.Add(pf);

                PathGeometry pg_trend = new PathGeometry();
                PathFigureCollection pfc_trend = new PathFigureCollection();

                PathFigure pf_trend = new PathFigure();
                PathSegmentCollection psc_trend = new PathSegmentCollection();

                // The gradient runs left to right. With the brush's default relative mapping, stop
                // offsets are fractions of the path's bounding-box width.
                LinearGradientBrush brush = new LinearGradientBrush();
                brush.StartPoint = new System.Windows.Point(0, 0);
                brush.EndPoint = new System.Windows.Point(1, 0);

                //價格
                System.Int64 priceRange = ScaleMaxPrice - ScaleMinPrice;
                double priceVal = 0;

                // The first entry adds two stops and each later entry adds three, so N entries
                // give 3N-1 stops. Each offset is the stop's position in that sequence divided by
                // count. With N=2, count is 5 and the offsets are 0, 0.2, 0.4, 0.6 and 0.8.
                int count = TrendDataList.Count * 3 - 1;

                priceVal = td.High - ScaleMinPrice;
                y = h - 5 - hh * (double)priceVal / (double)priceRange;
                // The polyline starts at the first entry's High and then drops to its Low, both at
                // x=0.
                pf_trend.StartPoint = new System.Windows.Point(0, y);
                psc_trend.Add(ls);

                if (td.High > ReferencePrice) { brush.GradientStops.Add(new GradientStop(Colors.Red, (double)brush.GradientStops.Count / (double)count)); }
                else if (td.High < ReferencePrice) { brush.GradientStops.Add(new GradientStop(Colors.Green, (double)brush.GradientStops.Count / (double)count)); }
                else { brush.GradientStops.Add(new GradientStop(Colors.White, (double)brush.GradientStops.Count / (double)count)); }
                priceVal = td.Low - ScaleMinPrice;
                ls = new LineSegment();
                y = h - 5 - hh * (double)priceVal / (double)priceRange;
                ls.Point = new System.Windows.Point(0, y);
                psc_trend.Add(ls);
                if (td.Low > ReferencePrice) { brush.GradientStops.Add(new GradientStop(Colors.Red, (double)brush.GradientStops.Count / (double)count)); }
                else if (td.Low < ReferencePrice) { brush.GradientStops.Add(new GradientStop(Colors.Green, (double)brush.GradientStops.Count / (double)count)); }
                else { brush.GradientStops.Add(new GradientStop(Colors.White, (double)brush.GradientStops.Count / (double)count)); }

                // Holds the previous entry's close, the first vertex drawn for the next entry.
                long nowPrice = td.Close;

                for (int i = 1; i < TrendDataList.Count; i++)//跳過第0個
                {
                    td = TrendDataList[i];

                    #region 時間擺放與坐標線
                    if (td.Time / 10000 != NowTime / 10000)//一小時檢查一次
                    {
                        TextBlock t = new TextBlock();
                        t.Foreground = Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush;
                        t.FontSize = 10;

                        Canvas.SetLeft(t, i);
                        Canvas.SetTop(t, Y);
                        DateTime dt = UtcToLocal(td.Date, td.Time);
                        t.Text = string.Format("{0:00}:{1:00}", dt.Hour, dt.Minute);
                        ScaleTimeList.Add(t);
                        this.myCanvas.Children.Add(t);

                        Line l = new Line();
                        l.X1 = i;
                        l.X2 = l.X1;
                        l.Y1 = 0;
                        l.Y2 = Y;

                        l.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromRgb(30, 30, 30));
                        l.StrokeThickness = 1;
                        ScaleTimeLineList.Add(l);
                        this.myCanvas.Children.Add(l);
                    }

                    NowTime = td.Time;
                    #endregion

                    if (td.Volume > 0)
                    {
                        pf = new PathFigure();
                        psc = new PathSegmentCollection();
                        pf.StartPoint = new System.Windows.Point(i, Y0);
                        pf.IsClosed = true;
                        ls = new LineSegment();

                        y = Y0 - hhh * (td.Volume) / ScaleMaxVol;
                        ls.Point = new System.Windows.Point(i, y);
                        psc.Add(ls);
                        pf.Segments = psc;
                        pfc.Add(pf);
                    }

                    // Each entry adds three vertices, all at x=i: the previous close, then High,
                    // then Low. Each vertex is coloured by its own price.
                    priceVal = nowPrice - ScaleMinPrice;
                    ls = new LineSegment();
                    y = h - 5 - hh * (double)priceVal / (double)priceRange;
                    ls.Point = new System.Windows.Point(i, y);
                    psc_trend.Add(ls);

                    if (nowPrice > ReferencePrice) { brush.GradientStops.Add(new GradientStop(Colors.Red, (double)brush.GradientStops.Count / (double)count)); }
                    else if (nowPrice < ReferencePrice) { brush.GradientStops.Add(new GradientStop(Colors.Green, (double)brush.GradientStops.Count / (double)count)); }
                    else { brush.GradientStops.Add(new GradientStop(Colors.White, (double)brush.GradientStops.Count / (double)count)); }                    
                    priceVal = td.High - ScaleMinPrice;
                    ls = new LineSegment();
                    y = h - 5 - hh * (double)priceVal / (double)priceRange;
                    ls.Point = new System.Windows.Point(i, y);
                    psc_trend.Add(ls);
                    if (td.High > ReferencePrice) { brush.GradientStops.Add(new GradientStop(Colors.Red, (double)brush.GradientStops.Count / (double)count)); }
                    else if (td.High < ReferencePrice) { brush.GradientStops.Add(new GradientStop(Colors.Green, (double)brush.GradientStops.Count / (double)count)); }
                    else { brush.GradientStops.Add(new GradientStop(Colors.White, (double)brush.GradientStops.Count / (double)count)); }
                    priceVal = td.Low - ScaleMinPrice;
                    ls = new LineSegment();
                    y = h - 5 - hh * (double)priceVal / (double)priceRange;
                    ls.Point = new System.Windows.Point(i, y);
                    psc_trend.Add(ls);
                    if (td.Low > ReferencePrice) { brush.GradientStops.Add(new GradientStop(Colors.Red, (double)brush.GradientStops.Count / (double)count)); }
                    else if (td.Low < ReferencePrice) { brush.GradientStops.Add(new GradientStop(Colors.Green, (double)brush.GradientStops.Count / (double)count)); }
                    else { brush.GradientStops.Add(new GradientStop(Colors.White, (double)brush.GradientStops.Count / (double)count)); }

                    // Carried forward so the next entry's first vertex is this close.
                    nowPrice = td.Close;
                }

                //最高最低價的數值擺放
                if (HighPriceIdx >= 0)
                {
                    if (HighPriceIdx > this.myCanvas.ActualWidth - this.tbHigh.ActualWidth) { Canvas.SetLeft(tbHigh, this.myCanvas.ActualWidth - tbHigh.ActualWidth); }
                    else { Canvas.SetLeft(tbHigh, HighPriceIdx + 2); }

                    // The high and low labels are placed by the same rules as in UpdateTrend_v5.
                    priceVal = HighPrice - ScaleMinPrice;
                    y = h - 5 - hh * (double)priceVal / (double)priceRange - tbHigh.ActualHeight;
                    if (y < 0) { y = 0; }
                    else if (y > h - tbHigh.ActualHeight) { y = h - tbHigh.ActualHeight; }
                    Canvas.SetTop(tbHigh, y);
                }
                if (LowPriceIdx >= 0)
                {
                    if (LowPriceIdx > this.myCanvas.ActualWidth - this.tbLow.ActualWidth) { Canvas.SetLeft(tbLow, this.myCanvas.ActualWidth - tbLow.ActualWidth); }
                    else { Canvas.SetLeft(tbLow, LowPriceIdx + 2); }

                    priceVal = LowPrice - ScaleMinPrice;
                    y = h - 5 - hh * (double)priceVal / (double)priceRange + 2;
                    if (y < 0) { y = 0; }
                    else if (y > h - tbLow.ActualHeight) { y = h - tbLow.ActualHeight; }
                    Canvas.SetTop(tbLow, y);
                }

                // Volume geometry is assigned here the same way as in UpdateTrend_v5.
                pg.Figures = pfc;
                pathVolTrend.Data = pg;

                // The single price figure is assembled only after the loop, so the path is
                // replaced in one assignment.
                pf_trend.Segments = psc_trend;
                pfc_trend.Add(pf_trend);

                pg_trend.Figures = pfc_trend;
                pathPriceTrend.Data = pg_trend;
                // The brush is set together with the new geometry, so the stop offsets match this
                // path's vertex count.
                pathPriceTrend.Stroke = brush;
            }
        }
    }
}
