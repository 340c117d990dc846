/*
 * Draws a chart's horizontal time axis: spaced text labels with short tick marks, plus a floating
 * tag showing the full date/time of the bar under the mouse. Each label's Tag holds a bar index as
 * a string, and its text is read from the main control's data list at that index. TC_DrawTech
 * decides between rebuilding every label, when width, bar count or bar width change, and only
 * re-tagging and re-texting the existing labels. TC_SetRealTimeData computes m_idxShiht, which
 * updateTimeValue uses to shift the label indexes as new bars arrive. setComponet must be called
 * before drawing, because TC_DrawTech does nothing while mainCtrl is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using ValleTix.Controller;

namespace ValleTix.Components
{
    /// <summary>
    /// TimeScale.xaml 的互動邏輯
    /// </summary>
    public partial class TimeScale : Canvas
    {
        /// <summary>
        /// X positions of the labels, before the left-scale offset is added. A position is recorded
        /// even when its label is dropped as a duplicate.
        /// </summary>
        public List<double> posList = new List<double>();

        /// <summary>
        /// Labels in creation order; in the evenly spaced layout this runs from the rightmost label
        /// leftwards.
        /// </summary>
        private List<TextBlock> infoList = new List<TextBlock>();
        private Path drawPath = new Path();
        private PathFigure myPathFigure = new PathFigure();
        private PathGeometry myPathGeometry = new PathGeometry();
        private Base.TagItem infoItem = new Base.TagItem(1);
        private ValleTix.Controller.MultiMainControl mainCtrl = null;
        private bool isIniInfo = false;
        /// <summary>
        /// m_views, m_oldwidth and m_width cache the bar count, canvas width and bar width of the
        /// last full rebuild, and are compared to decide whether to rebuild again.
        /// </summary>
        private int m_views = 0;
        private int m_oldViewIndex = 0;
        /// <summary>
        /// Extra index shift set by TC_SetRealTimeData; updateTimeValue adds it to the kbar offset
        /// minus the shift value.
        /// </summary>
        private int m_idxShiht = 0;
        private double m_oldwidth = 0;
        private int m_orderidx = -1;
        private double m_width = 0;
        /// <summary>
        /// Width of the vertical value scale, subtracted from the canvas width when placing the
        /// rightmost label; setComponet overwrites the default.
        /// </summary>
        internal double m_vScaleWidth = 65 ;

        public TimeScale()
        {
            this.InitializeComponent();
            drawPath.StrokeThickness = 1;
            myPathGeometry.Figures.Add(myPathFigure);
            drawPath.Data = myPathGeometry;
            this.SizeChanged += TimeScale_SizeChanged;

        }

        /// <summary>
        /// Clips the inner canvas to this control's new size, then redraws with refreshData so the
        /// label indexes are reassigned.
        /// </summary>
        void TimeScale_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size panelClip = new Size(this.ActualWidth, this.ActualHeight);
            RectangleGeometry rg = new RectangleGeometry(new System.Windows.Rect(new System.Windows.Point(0, 0), panelClip));
            this.canvas.Clip = rg;
            TC_DrawTech(true);
        }

        public void setComponet(Controller.MultiMainControl main)
        {
            this.mainCtrl = main;
           
            this.mainCtrl.TC_SetGlobalBinding(drawPath, Shape.StrokeProperty, GlobalSettingKey.ChartBorderColor);

            m_vScaleWidth = mainCtrl.TC_ScalseWidth;
        }

        /// <summary>
        /// Leaves the text unchanged when idx is at or beyond the bar count. Type 4 shows the time,
        /// with the formatted date in front only on the last label in infoList when the day
        /// differs; types above 4 show the time only; lower types show the date.
        /// </summary>
        private void setTextValue(TextBlock tb, int idx)
        {
            if (mainCtrl.TC_TotalBarCount == 0)
            {
                tb.Text = "";
                return;
            }
            if (idx < mainCtrl.TC_TotalBarCount)
            {
                if (mainCtrl.TC_TimeType == 4)
                {
                  if (isDiffDay(idx,tb)&&infoList.IndexOf(tb) == infoList.Count - 1&& mainCtrl.TC_ContainerType != 2)
                            tb.Text =   MultiMainControl.TC_GetTimeFormat(mainCtrl.TC_DataList_All[idx].Date.ToString(), 0) + " " + mainCtrl.TC_DataList_All[idx].Time ;
                   else 
                     tb.Text = mainCtrl.TC_DataList_All[idx].Time;
                }
                else if (mainCtrl.TC_TimeType > 4)
                        tb.Text = mainCtrl.TC_DataList_All[idx].Time;       
                else
                       tb.Text = mainCtrl.TC_DataList_All[idx].Date.ToString();
            }
        }

        /// <summary>
        /// Compares the bar's date with the bar of the preceding label in infoList, or of the last
        /// label when tb is not in the list. The first label never counts as a new day.
        /// </summary>
        private bool isDiffDay(int idx, TextBlock tb)
        {
            if(infoList.Count>0)
            {
                int index = infoList.IndexOf(tb);

              
                try
                {
                    if (index != 0)
                    {
                        int lastpos = 0;
                        if (index != -1)
                        {
                            // The neighbour's Tag is shifted the same way as in updateTimeValue,
                            // by subtracting ShiftValue and adding m_idxShiht, to get its data
                            // index.
                            lastpos = int.Parse(infoList[index - 1].Tag.ToString()) - mainCtrl.TC_ShiftValue + m_idxShiht;
                        }
                        else
                        {
                            lastpos = int.Parse(infoList.Last().Tag.ToString()) - mainCtrl.TC_ShiftValue + m_idxShiht;
                        }
                        // A neighbour index outside the data gives false instead of an exception.
                        if (lastpos > -1 && lastpos < mainCtrl.TC_TotalBarCount)
                        {
                            if (mainCtrl.TC_DataList_All[idx].Date != mainCtrl.TC_DataList_All[lastpos].Date)
                            {
                                return true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.StackTrace });

                }

            }
            return false;
        }

        /// <summary>
        /// Returns the minute of bar idx. Past the last bar, for types 4 and up, it extrapolates
        /// one minute per bar from the last bar's "HH:mm"; e.g. last time 13:58, 100 bars, idx 102
        /// gives newIdx 3, so 14:01, and returns 1.
        /// </summary>
        private int getMins(int idx)
        {
            if (mainCtrl.TC_TotalBarCount == 0)
            {
                return -1;
            }
            int result = 0;
            if (idx >= mainCtrl.TC_TotalBarCount)
            {
                int newIdx = idx - mainCtrl.TC_TotalBarCount + 1;
                if (mainCtrl.TC_TimeType >= 4)
                {
                    string[] lastArr = mainCtrl.TC_DataList_All.Last().Time.Split(':');

                    // The calendar day here only carries the hour and minute for AddMinutes, which
                    // handles rolling over the hour.
                    DateTime someDate = new DateTime(2013, 9, 05, int.Parse(lastArr[0]), int.Parse(lastArr[1]), 0);

                    result = someDate.AddMinutes(newIdx).Minute;
                }
            }
            else
            {
                if (mainCtrl.TC_TimeType == 4)
                {
                    string[] lastArr = mainCtrl.TC_DataList_All[idx].Time.Split(':');
                    // Within range, only type 4 parses the minute; other types, and a failed
                    // parse, return 0.
                    int.TryParse(lastArr[1], out result);
                }
            }
            return result;
        }
        /// <summary>
        /// 更新時間軸上的時間
        /// </summary>
        private void updateTimeValue()
        {
            // When idxValue is negative, every label's index moves left by it; e.g. Tag 50 with
            // idxValue -3 shows bar 47. Zero or positive leaves the tags as they are.
            int idxValue = m_idxShiht + mainCtrl.TC_KbarOffset - mainCtrl.TC_ShiftValue;
            foreach (TextBlock tb in infoList)
            {
                int pos = int.Parse(tb.Tag.ToString()) + (idxValue < 0 ? idxValue : 0);
                // Only indexes above 0 are refreshed, so a label at bar 0 keeps its previous text.
                if(pos>0)
                setTextValue(tb, pos);
            }
        }

        /// <summary>
        /// Blanks the labels but keeps them in infoList and the canvas, so a later redraw can reuse
        /// them without a rebuild.
        /// </summary>
        public  void TC_ClearView()
        {
            m_orderidx = -1;
            Item_Canvas.Children.Clear();
            foreach (TextBlock tb in infoList)
            {
                tb.Text = "";
            }
            myPathFigure.Segments.Clear();
        }
        /// <summary>
        /// Releases everything; afterwards TC_DrawTech and TC_ShowInfo return at once, because
        /// mainCtrl is null.
        /// </summary>
        public void TC_Close()
        {
            infoList.Clear();
            this.Item_Canvas.Children.Clear();
            this.canvas.Children.Clear();
            myPathFigure.Segments.Clear();
            myPathGeometry.Clear();
            infoItem = null;
            myPathFigure = null;
            myPathGeometry = null;
            drawPath = null;
            mainCtrl = null;
        }

        /// <summary>
        /// Only acts when isAdd is set. It then makes updateTimeValue's idxValue equal to the
        /// rightmost visible index minus the first label's Tag; e.g. view index 10, 50 bars and Tag
        /// 62 give 59-62 = -3.
        /// </summary>
        public void TC_SetRealTimeData(bool isAdd = false)
        {
            if (isAdd)
            {
                int barcount = mainCtrl.TC_ViewBarCount;
                if (barcount == 0)
                {
                    return;
                }
                // An empty infoList makes infoList[0] throw; the error is logged and no labels are
                // updated.
                try
                {
                    m_idxShiht = mainCtrl.TC_ViewBarIndex + barcount - 1 - int.Parse(infoList[0].Tag.ToString()) +
                                     mainCtrl.TC_ShiftValue - mainCtrl.TC_KbarOffset;
                    updateTimeValue();
                }
                catch(Exception ex)
                {

                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.StackTrace });

                }
              
            }
        }
        /// <summary>
        /// Lays out the axis. A full rebuild recreates labels and ticks; otherwise the existing
        /// labels are re-tagged only when refreshData is set, and their texts are refreshed.
        /// </summary>
        public  void TC_DrawTech(bool refreshData)
        {
            if (mainCtrl == null)
            {
                return;
            }
            try
            {
                if (mainCtrl.TC_TotalBarCount == 0)
                {
                    TC_ClearView();
                    return;
                }
                int barcount = mainCtrl.TC_ViewBarCount;
                if (barcount == 0)
                {
                    TC_ClearView();
                    return;
                }
                //目前回傳-1 為一頁全部
                if (barcount == -1)
                {
                    // Here -1 means a single page holds every bar, so all bars count as visible.
                    barcount = mainCtrl.TC_TotalBarCount;
                }

                int viewsCount = mainCtrl.TC_ViewsCount;
                if (viewsCount < 0)
                {
                    viewsCount = barcount; //資料為第一頁之資料
                }
                
                // Outside container type 2, or in normal type, the layout is rebuilt on every
                // call; otherwise only when width, bar count or bar width change.
                if (m_oldwidth != canvas.Width || barcount != m_views || m_width != mainCtrl.TC_BarWidth || mainCtrl.TC_ContainerType != 2 || mainCtrl.TC_isNormalType)
                {
                    canvas.Children.Clear();
                    posList.Clear();
                    infoList.Clear();
                    myPathFigure.Segments.Clear();

                    int kbarOffset = mainCtrl.TC_KbarOffset;
                    int shiftBarCount = mainCtrl.TC_ShiftValue;

                    m_oldViewIndex = mainCtrl.TC_ViewBarIndex;

                    // idx starts at the rightmost visible bar and walks left.
                    int idx = m_oldViewIndex + viewsCount - 1;
                    m_idxShiht = 0;

                    m_views = barcount;
                    m_oldwidth = canvas.Width;
                    m_width = mainCtrl.TC_BarWidth;

                    // X of the rightmost bar centre: the canvas width minus half a bar and the
                    // value-scale width.
                    double width = canvas.Width - mainCtrl.TC_BarWidth / 2 - m_vScaleWidth;
                    int n = 0;
                    // Bars per label, chosen so labels sit at least 70 px apart; e.g. bar width 8
                    // gives (int)8.75+1 = 9 bars, and width70 = 72.
                    int perWidthIdx = (int)(70 / m_width) + 1;
                    double width70 = m_width * perWidthIdx;

                    Binding textBinding = new Binding(GlobalSettingKey.ChartFontColor.ToString());
                    textBinding.Source = mainCtrl.TC_GlobalSetDB;

                    // Type 0, and type 4 outside container type 2 (or in normal type), label the
                    // bar positions in timeScaleMonthList; all other cases use evenly spaced
                    // labels.
                    if (mainCtrl.TC_TimeType == 0 || ((mainCtrl.TC_TimeType == 4) && (mainCtrl.TC_ContainerType != 2 || mainCtrl.TC_isNormalType)))
                    {
                        int rightIndex = mainCtrl.TC_ViewBarIndex + barcount;
                        // The right edge is clamped to the last data index so the range test below
                        // stays inside the data.
                        if (rightIndex >= mainCtrl.TC_DataList_All.Count)
                            rightIndex = mainCtrl.TC_DataList_All.Count - 1;

                        // The position list is read while holding the lock on the main control's
                        // data list.
                        lock (mainCtrl.TC_allDataList)
                        {
                            //跨月
                            foreach (int timeScaleMonthPos in mainCtrl.timeScaleMonthList)
                            {
                                if (timeScaleMonthPos >= mainCtrl.TC_ViewBarIndex && timeScaleMonthPos <= rightIndex)
                                {
                                    // Positions left of the canvas are pinned to half a bar width,
                                    // so their label stays visible at the left edge.
                                    double timeScaleMonthDrawSpot = width - m_width * (idx - timeScaleMonthPos);
                                    if (timeScaleMonthDrawSpot < 0)
                                    {
                                        timeScaleMonthDrawSpot = m_width / 2;
                                    }

                                    bool isLabelDuplicated = false;

                                    foreach (double pos in posList)
                                    {
                                        // A position within 50 px of an earlier one still gets a
                                        // tick mark, but no label, so labels do not overlap.
                                        if (pos > timeScaleMonthDrawSpot - 50 && pos < timeScaleMonthDrawSpot + 50)
                                        {
                                            isLabelDuplicated = true;
                                            break;
                                        }
                                    }

                                    posList.Add(timeScaleMonthDrawSpot);

                                    if (mainCtrl.TC_isLeftScalse)
                                    {
                                        // The left-scale offset is added after recording the
                                        // position, so posList keeps unshifted coordinates.
                                        timeScaleMonthDrawSpot = timeScaleMonthDrawSpot + mainCtrl.TC_ScalseWidth;
                                    }

                                    if (!isLabelDuplicated)
                                    {
                                        TextBlock labelTextBlock = new TextBlock();

                                        labelTextBlock.SetBinding(TextBlock.ForegroundProperty, textBinding);

                                        labelTextBlock.FontSize = 11;

                                        labelTextBlock.MinWidth = width70;
                                        labelTextBlock.TextAlignment = TextAlignment.Center;
                                        labelTextBlock.HorizontalAlignment = HorizontalAlignment.Center;

                                        // A label that would start left of x=0 is left-aligned at
                                        // -(20/m_width)*2 instead, e.g. -5 for bar width 8.
                                        if (timeScaleMonthDrawSpot - labelTextBlock.MinWidth / 2 < 0)
                                        {
                                            labelTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
                                            SetLeft(labelTextBlock, -(20 / m_width) * 2);
                                        }
                                        else
                                        {
                                            SetLeft(labelTextBlock,
                                                    timeScaleMonthDrawSpot - labelTextBlock.MinWidth / 2);
                                        }

                                        SetTop(labelTextBlock, 5);
                                        // The label is added to infoList before its text is set,
                                        // so isDiffDay finds it and compares it with the label
                                        // before it.
                                        infoList.Add(labelTextBlock);
                                        setTextValue(labelTextBlock, timeScaleMonthPos);
                                        labelTextBlock.Tag = timeScaleMonthPos.ToString();
                                        canvas.Children.Add(labelTextBlock);
                                    }

                                    //繪製下方畫線
                                    if (!mainCtrl.m_isTopScalse)
                                    {
                                        // Ticks are 4 px high; the first one sets the figure
                                        // start, and later ones move there with a non-stroked
                                        // segment first.
                                        if (n == 0)
                                        {
                                            myPathFigure.StartPoint = new Point(timeScaleMonthDrawSpot, 0);
                                            myPathFigure.Segments.Add(new LineSegment(new Point(timeScaleMonthDrawSpot, 4), true));
                                        }
                                        else
                                        {
                                            myPathFigure.Segments.Add(new LineSegment(new Point(timeScaleMonthDrawSpot, 0), false));
                                            myPathFigure.Segments.Add(new LineSegment(new Point(timeScaleMonthDrawSpot, 4), true));
                                        }
                                    }

                                    n++;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Labels are placed from right to left every perWidthIdx bars until the
                        // view start or the left margin is reached.
                        while (idx >= mainCtrl.TC_ViewBarIndex)
                        {
                            TextBlock tb = new TextBlock();

                            tb.SetBinding(TextBlock.ForegroundProperty, textBinding);

                            tb.FontSize = 11;

                            tb.MinWidth = width70;
                            tb.TextAlignment = TextAlignment.Center;
                            tb.HorizontalAlignment = HorizontalAlignment.Center;


                            // E.g. width 500, bar width 8 and 9 bars per label give x = 500, 428,
                            // 356 and so on; the loop stops once x drops below 5.
                            double pos = width - m_width * (n * perWidthIdx);


                            if (pos < 5)
                            {
                                break;
                            }
                            posList.Add(pos);
                            if (mainCtrl.TC_isLeftScalse)
                            {
                                pos = pos + mainCtrl.TC_ScalseWidth;
                            }

                            SetLeft(tb, pos - tb.MinWidth / 2);
                            SetTop(tb, 5);
                            infoList.Add(tb);
                            setTextValue(tb, idx);
                            tb.Tag = idx.ToString();

                            //繪製下方畫線
                            if (!mainCtrl.m_isTopScalse)
                            {
                                if (n == 0)
                                {
                                    myPathFigure.StartPoint = new Point(pos, 0);
                                    myPathFigure.Segments.Add(new LineSegment(new Point(pos, 4), true));
                                }
                                else
                                {
                                    // Apart from the first label, each label also gets a 2 px
                                    // minor tick half a label width to its right, midway to the
                                    // previous label.
                                    myPathFigure.Segments.Add(new LineSegment(new Point(pos + tb.MinWidth/2, 0), false));
                                    myPathFigure.Segments.Add(new LineSegment(new Point(pos + tb.MinWidth/2, 2), true));
                                    myPathFigure.Segments.Add(new LineSegment(new Point(pos, 0), false));
                                    myPathFigure.Segments.Add(new LineSegment(new Point(pos, 4), true));
                                }
                            }

                            canvas.Children.Add(tb);
                            n++;
                            idx = idx - perWidthIdx;
                        }
                    }
                    // The tick path is added after the labels, so it is drawn above them.
                    canvas.Children.Add(drawPath);
                }
                else
                {
                    if (refreshData)
                    {
                        // Without a rebuild, the labels keep their x positions and receive new
                        // indexes from the rightmost bar, stepping by the same bars-per-label
                        // count.
                        int k = 0;
                        m_idxShiht = 0;
                        int sepIdx = (int)(70 / m_width) + 1;
                        int idx = mainCtrl.TC_ViewBarIndex + viewsCount - 1;

                        while(k < infoList.Count)
                        {
                            infoList[k].Tag = idx.ToString();
                            ++k;
                            idx = idx - sepIdx;
                        }
                    }
                    // Texts are refreshed only when the visible bars plus the kbar offset cover
                    // viewsCount.
                    if (barcount + mainCtrl.TC_KbarOffset >= viewsCount)
                    {
                        updateTimeValue();
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.StackTrace });
            }

        }

        /// <summary>
        /// Shows the tag for bar idx. Any shown tag is removed first, so an index out of range, or
        /// the mouse outside the chart, just hides it.
        /// </summary>
        public void TC_ShowInfo(int idx)
        {
            if (mainCtrl == null || mainCtrl.TC_TotalBarCount == 0)
            {
                return;
            }

            if (Item_Canvas.Children.Contains(infoItem))
            {
                Item_Canvas.Children.Remove(infoItem);
            }
            if (idx < 0 || idx >= mainCtrl.TC_TotalBarCount)
            {
                return;
            }
            if (!mainCtrl.TC_MOUSEIN)
            {
                return;
            }

            if (idx < mainCtrl.TC_DataList_All.Count)
            {

                if(mainCtrl.m_type == 4)
                infoItem.text_value.Text = MultiMainControl.TC_GetTimeFormat(mainCtrl.TC_DataList_All[idx].Date.ToString(), 1)+ " "+ mainCtrl.TC_DataList_All[idx].Time;
                else
                     infoItem.text_value.Text = MultiMainControl.TC_GetTimeFormat(mainCtrl.TC_DataList_All[idx].Date.ToString(), 1);

                m_orderidx = idx;
                // The tag sits near the bar centre; e.g. bar width 8 and idx 10 bars after the
                // view start give 80 + 5 - 3 = 82.
                double w = m_width > 3 ? m_width / 2 + 1 : m_width / 2;
                double lp = m_width * (idx - mainCtrl.TC_ViewBarIndex) + w - 3;

                SetLeft(infoItem, lp);
                // Colour bindings, vertical placement, z-order and max width are set only on the
                // first display.
                if (!isIniInfo)
                {
                    mainCtrl.TC_SetGlobalBinding(infoItem.Bvalue, Panel.BackgroundProperty,
                                                 GlobalSettingKey.ChartFontColor);
                    if (mainCtrl.TC_ContainerType != 2 || mainCtrl.TC_isNormalType)
                        mainCtrl.TC_SetGlobalBinding(infoItem.text_value, TextBlock.ForegroundProperty,
                                                     GlobalSettingKey.ChartBackground);
                    else
                      infoItem.text_value.Foreground = System.Windows.Media.Brushes.White;  

                    SetTop(infoItem, 5);
                    Panel.SetZIndex(infoItem, 2);

                    if (mainCtrl.m_isTopScalse)
                    {
                        infoItem.Bvalue.CornerRadius = new CornerRadius(0);
                    }
                    infoItem.MaxWidth = 100;
                    isIniInfo = true;
                }
            }

            // If idx is within the bar count but past the data list, the tag is re-added with its
            // previous text and position.
            Item_Canvas.Children.Add(infoItem);
        }

      

      
    }
}
