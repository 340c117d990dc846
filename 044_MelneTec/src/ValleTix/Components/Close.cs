/*
 * Draws one close-price line per symbol on a chart canvas and reports each symbol's close value at
 * a cursor position. TC_SetTechData builds symbolList from listKData, merges each symbol's rows
 * from TechFunc.SMA into closeDt and passes every rateClose value to setDataLimit. DrawData,
 * reached through TC_DrawTech, filters closeDt per symbol, fills allCloseList and builds one Path
 * per symbol. TC_AddInfoItemList picks a color for each info item into line_colorStrList, and it,
 * TC_ColorChanged and RemoveSymbol persist "symbols|colors|interval index" through
 * DockTrader_WriteUserSetting. Index i in symbolList, line_colorStrList, drawPathList,
 * allCloseList and addinfoItemList refers to the same symbol, which TC_ShowInfo checks before
 * reading; TC_RedrawLastBar then moves a symbol's final segment into its own figure and retargets
 * it to the latest close.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;
using TCoreAPI;
using ValleTix;
using ValleTix.Components;
using ValleTix.Components.Base;
using ValleTix.Controller;

namespace MelneTec.Components
{
    public class Close : BaseControl
    {
        #region Property
        List<double> list_close = new List<double>();

        /// <summary>
        /// 計算週期
        /// </summary>
        private BaseProperty<int> close_day = new BaseProperty<int>(0);

        /// <summary>
        /// 是否填入線
        /// </summary>
        private BaseProperty<bool> isFillLine = new BaseProperty<bool>(false);

        /// <summary>
        /// 線顏色
        /// </summary>
        private SolidColorBrush line_color = Brushes.White;

        /// <summary>
        /// 線粗細
        /// </summary>
        private int line_thickness = 1;

        Path triangle = new Path();
        PathGeometry trianglePathGeometry = new PathGeometry();

        PathFigure triangleFigure = new PathFigure();
        #endregion

        /// <summary>
        /// 使用的圖表物件
        /// </summary>
        Path drawPath = new Path();
        PathFigure myPathFigure = new PathFigure();
        PathGeometry myPathGeometry = new PathGeometry();
        Ellipse myRound;
        Path drawPathLast = new Path();
        PathFigure myPathFigureLast = new PathFigure();
        PathGeometry myPathGeometryLast = new PathGeometry();
        /// <summary>
        /// Copied from TC_scaleMax on each DrawData and used as the scale top by GetValleTixY in
        /// DrawData, TC_RedrawLastBar and TC_ShowInfo, so the latter two keep using the value from
        /// the last full draw.
        /// </summary>
        public double dScaleMax = 0;
        Path drawPath3 = new Path();
        PathFigure myPathFigure3 = new PathFigure();
        /// <summary>
        /// 使用的圖表物件
        /// </summary>
        List<Path> drawPathList = new List<Path>();
        /// <summary>
        /// These lists are rebuilt by DrawData with one entry per symbolList position, so index i
        /// always belongs to symbolList[i] after a completed draw.
        /// </summary>
        List<PathFigure> myPathFigureList = new List<PathFigure>();
        List<PathGeometry> myPathGeometryList = new List<PathGeometry>();
        /// <summary>
        /// The figure at index i receives the final segment of symbol i's main figure in
        /// TC_RedrawLastBar, so the live bar can be redrawn without rebuilding the whole line.
        /// </summary>
        List<Path> drawPathLastList = new List<Path>();
        List<PathFigure> myPathFigureLastList = new List<PathFigure>();
        List<PathGeometry> myPathGeometryLastList = new List<PathGeometry>();

        /// <summary>
        /// Snapshots of ViewBarIndex and ViewBarCount: the first visible bar index and how many
        /// bars fit in the view.
        /// </summary>
        int m_index;
        int m_count;

        /// <summary>
        /// Order comes from listKData and defines the index order for every parallel list in this
        /// class.
        /// </summary>
        List<string> symbolList = new List<string>();
        /// <summary>
        /// allCloseList[i][k] is the raw close of symbol i at bar k, taken in closeDt row order and
        /// covering all bars, not only visible ones.
        /// </summary>
        List<List<double>> allCloseList = new List<List<double>>();
        /// <summary>
        /// Holds the rows of all symbols together; rows are told apart only by the "symbol" column,
        /// rateClose drives the y position and close drives the displayed text.
        /// </summary>
        DataTable closeDt = new DataTable();

        /// <summary>
        /// Set when parameter field 3 is "1"; used as the default when TC_SetComponent creates the
        /// global price-tag property.
        /// </summary>
        bool isLastPrice;


        public override string TC_GetInfo(int idx)
        {
            // Builds one "title:value" line per symbol joined by newlines, but returns "" as soon
            // as any symbol has no value at idx; with series of 100 and 80 values and idx 90 the
            // whole result is "" even though the first line was built.
            string result = "";
            List<string> title = new List<string>();
            // Builds display names first; a title is added for every symbol even when the name is
            // blank, so title stays aligned with symbolList.
            for (int j = 0; symbolList.Count() > j; j++)
            {
                string symbolName = Util.GetSymbolName(symbolList[j]);
                var instrumentInfov = Util.GetInstrumentInfo(symbolList[j]);
                if (!string.IsNullOrWhiteSpace(symbolName))
                {
                    // For a symbol ending in ".HOT", "HOT" in the name is replaced by the last
                    // dot-separated part of HotMonth plus " *"; a HotMonth of "a.b" turns "HOT"
                    // into "b *".
                    if (symbolList[j].EndsWith(".HOT"))
                    {
                        string month = instrumentInfov.HotMonth.Split('.').Last();
                        symbolName = symbolName.Replace("HOT", month + " *");
                    }
                }
                title.Add(symbolName);
            }
            for (int i = 0; i < symbolList.Count; i++)
            {
                if (result.Length != 0)
                {
                    result += "\n";
                }

                if (title.Count <= i)
                {
                    return "";
                }
                if (allCloseList[i].Count <= idx)
                {
                    return "";
                }
                result += title[i] + ":" + TransValueFormat(allCloseList[i][idx], symbolList[i]);
            }
            return result;
        }

        public Close()
        {
            // The triangle path is wired to its own figure and placed on Tech_Canvas once;
            // drawPathLast is wired but not added to the canvas.
            trianglePathGeometry.Figures.Add(triangleFigure);
            triangle.Data = trianglePathGeometry;
            triangle.IsHitTestVisible = false;
            Tech_Canvas.Children.Add(triangle);

            myPathGeometryLast.Figures.Add(myPathFigureLast);
            drawPathLast.Data = myPathGeometryLast;
            drawPathLast.IsHitTestVisible = false;
        }


        /// <summary>
        /// One InfoItem per drawn line; TC_AddInfoItemList appends one per call and returns the
        /// whole list.
        /// </summary>
        List<InfoItem> addinfoItemList = new List<InfoItem>();
        List<InfoItem> list = new List<InfoItem>();
        /// <summary>
        /// Color strings readable by BrushConverter, aligned by position with symbolList;
        /// TC_ClearView keeps them when IscboMins is true, so a change of interval keeps the line
        /// colors.
        /// </summary>
        List<string> line_colorStrList = new List<string>();
        List<drawData> drawDataList = new List<drawData>();
        /// <summary>
        /// Default colors from the app property, split on ':'; an empty property yields one empty
        /// entry, which the first-item branch treats as having no defaults.
        /// </summary>
        string[] defaultColorArr = Func.GetAppCommonProperty("MelneTec_DefaultLineColor", "").ToString().Split(':');

        /// <summary>
        /// 多線線圖首個線段的info
        /// </summary>
        /// <returns></returns>
        public override List<InfoItem> TC_AddInfoItemList(string strSymbolList)
        {


            // The Grid's DataContext is expected to hold "symbols|colors" with comma-separated
            // parts; it is read only while bLoaded is false, so stored colors only apply during
            // the first load.
            string param = (((UserControl1)FindParentUserControl1(this)).Parent as Grid).DataContext as string;
            string SortSymbol = string.Empty; string Color = string.Empty;
            // Without a '|' or after loading, SortSymbol and Color stay empty, so Color.Split(',')
            // gives a single "" and ColorList[0] == "".
            if (param.Split('|').Count() > 1 && bLoaded == false)
            {
                SortSymbol = param.Split('|')[0];
                Color = param.Split('|')[1];
            }

            List<string> ColorList = Color.Split(',').ToList();
            InfoItem item = new InfoItem();
            // The first item takes the stored color, else the first default, else a random one;
            // during loading later items take the stored color at their position; otherwise, while
            // fewer colors exist than series, an unused default or a random color is picked.
            if (line_colorStrList.Count == 0)
            {
                if (ColorList[0] != "")
                {
                    line_colorStrList.Add(ColorList[0]);
                }
                else
                {
                    // With no defaults a random color is used and persisted at once together with
                    // strSymbolList and the selected interval index.
                    if (defaultColorArr[0].Length == 0)
                    {
                        var color = GetRandomColor();
                        line_colorStrList.Add(color);
                        Func.SendMessage(FindParentUserControl1(this), Define.MessageType.Rule, strSymbolList + "|" + color + "|" + ((UserControl1)FindParentUserControl1(this)).cboMinsType.SelectedIndex.ToString(), "DockTrader_WriteUserSetting");
                    }
                    else
                    {
                        line_colorStrList.Add(defaultColorArr[0]);
                        Func.SendMessage(FindParentUserControl1(this), Define.MessageType.Rule, strSymbolList + "|" + defaultColorArr[0] + "|" + ((UserControl1)FindParentUserControl1(this)).cboMinsType.SelectedIndex.ToString(), "DockTrader_WriteUserSetting");
                    }
                }

            }
            else if (ColorList.Count > line_colorStrList.Count && SortSymbol != string.Empty)
            {
                // ColorList is indexed by the current count, so the nth call takes the nth stored
                // color.
                line_colorStrList.Add(ColorList[line_colorStrList.Count]);
            }
            else if (line_colorStrList.Count < listKData.Count)
            {
                //預設line
                int i = 0;
                // Takes the first default that is neither in the stored colors nor already in use
                // by another line.
                for (i = 0; i < defaultColorArr.Length; i++)
                {
                    if (defaultColorArr[i] == "") //line用完了
                    {
                        // Incrementing before break lets the check below see i == Length when the
                        // empty entry is the last one: with "a:b:" and both a and b in use, i
                        // reaches 2, becomes 3, and a random color is chosen.
                        i++; break;
                    }
                    if (!ColorList.Contains(defaultColorArr[i]) && !line_colorStrList.Contains(defaultColorArr[i]))
                    {
                        line_colorStrList.Add(defaultColorArr[i]);
                        break;
                    }
                }
                // i also equals Length when the loop finished without finding a free default.
                if (i == defaultColorArr.Length) //line用完了
                {
                    var color = GetRandomColor();
                    line_colorStrList.Add(color);
                }
                // Joins all colors with commas so the persisted setting lists every line's color
                // in symbol order.
                string tstr = string.Empty;
                for (int j = 0; j < line_colorStrList.Count; j++)
                {
                    if (tstr == string.Empty)
                        tstr = line_colorStrList[j];
                    else
                    {
                        tstr += "," + line_colorStrList[j];
                    }
                }
                Func.SendMessage(FindParentUserControl1(this), Define.MessageType.Rule, strSymbolList + "|" + tstr + "|" + ((UserControl1)FindParentUserControl1(this)).cboMinsType.SelectedIndex.ToString(), "DockTrader_WriteUserSetting");
            }

            // Colors the new item's title with the color at its own position, which requires one
            // of the branches above to have supplied a color for that position.
            item.text_title.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom(line_colorStrList[addinfoItemList.Count]));
            addinfoItemList.Add(item);
            // Once as many items exist as stored symbols, loading ends and later calls ignore the
            // DataContext; with SortSymbol "A,B" this happens on the second call.
            if (bLoaded == false && addinfoItemList.Count == SortSymbol.Split(',').Count() && SortSymbol != string.Empty)
            {
                bLoaded = true;
            }
            return addinfoItemList;
        }

        /// <summary>
        /// 多檔線圖變換顏色
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="newColor"></param>
        public override void TC_ColorChanged(string symbol, string newColor)
        {
            // Proceeds only after DrawData has built one last-path per symbol, so every index
            // below is valid in drawPathLastList.
            if (symbolList.Count != drawPathLastList.Count)
            {
                return;
            }
            int i = 0; string allsymbols = string.Empty;

            // Comma-joins all current symbols for the persisted setting.
            for (i = 0; i < symbolList.Count; i++)
            {
                if (allsymbols == string.Empty)
                    allsymbols = symbolList[i];
                else
                {
                    allsymbols += "," + symbolList[i];
                }
            }
            for (i = 0; i < symbolList.Count; i++)
            {
                // Only the first matching symbol is updated; the loop stops after it.
                if (symbolList[i] == symbol)
                {
                    line_colorStrList[i] = newColor;
                    line_colorStrList[i] = newColor;
                    string tstr = "";
                    for (int j = 0; j < line_colorStrList.Count; j++)
                    {
                        if (tstr.Length == 0)
                        {
                            tstr = line_colorStrList[j].ToString();
                        }
                        else
                        {
                            tstr += "," + line_colorStrList[j].ToString();
                        }
                    }
                    // Persists the full color list with the symbol list and the current interval
                    // index.
                    Func.SendMessage(FindParentUserControl1(this), Define.MessageType.Rule, allsymbols + "|" + tstr + "|" + ((UserControl1)FindParentUserControl1(this)).cboMinsType.SelectedIndex.ToString(), "DockTrader_WriteUserSetting");
                    addinfoItemList[i].text_title.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom(line_colorStrList[i]));
                    // drawPathList[i].Stroke is not set here; DrawData reads the new color from
                    // line_colorStrList when it next rebuilds the paths.
                    drawPathLastList[i].Stroke = drawPathList[i].Stroke.Clone();
                    break;
                }
            }

        }

        public override ParamControl TC_ShowSettingItem(int idx)
        {
            // Returns null when idx has no drawn path; otherwise the color setting is bound to
            // that symbol's path.
            if (drawPathList.Count <= idx)
            {
                return null;
            }
            return SettingBindingColor(drawPathList[idx], Func.GetResource("MelneTec.ValleTix.Close.k01", "Color").ToString(), 0);
        }


        /// <summary>
        /// 決定是否draw data包起來
        /// </summary>
        public override void TC_DrawTech()
        {
            // Drawing is delegated entirely to DrawData.
            DrawData();
        }




        /// <summary>
        /// 清除畫布內容
        /// </summary>
        public override void TC_ClearView(bool IscboMins = false)
        {
            // The base class is always cleared with false, whatever IscboMins is.
            base.TC_ClearView(false);

            triangleFigure.Segments.Clear();
            myPathFigure.Segments.Clear();
            myPathFigureLast.Segments.Clear();
            myPathFigure3.Segments.Clear();
            // In container 2 the main scale's tItem is taken off its Item_Canvas.
            if (TC_Container == 2)
            {
                BaseScale mainscale = TC_mainCtrl.TC_GetMainScale(TC_row);
                mainscale.Item_Canvas.Children.Remove(mainscale.tItem);
            }

            drawPathList.Clear();
            myPathFigureList.Clear();
            myPathGeometryList.Clear();
            drawPathLastList.Clear();
            myPathFigureLastList.Clear();
            myPathGeometryLastList.Clear();
            symbolList.Clear();
            drawDataList.Clear();
            allCloseList.Clear();
            closeDt.Clear();
            addinfoItemList.Clear();
            list.Clear();
            Tech_Canvas.Children.Clear();
            // Colors survive when the clear comes from an interval change, so redrawn lines keep
            // their colors.
            if (!IscboMins)
            {
                line_colorStrList.Clear();
            }
        }

        /// <summary>
        /// 產生線圖資料
        /// </summary>
        public override void TC_SetTechData(bool refreshData)
        {
            // Symbols and table are rebuilt only on refresh; otherwise the existing closeDt is
            // reused just to recompute the limits.
            if (refreshData)
            {
                symbolList.Clear();
                // Each symbol is taken from the first bar of its series, so every listKData entry
                // needs at least one bar.
                for (int i = 0; i < listKData.Count; i++)
                {
                    symbolList.Add(listKData[i][0].symbol);
                }

                // A fresh table is built each refresh and each symbol's SMA result is merged in,
                // so rows of all symbols sit in one table and are later separated by the "symbol"
                // column.
                closeDt = new DataTable();
                closeDt.Columns.Add("symbol", typeof(string));
                closeDt.Columns.Add("close", typeof(double));
                closeDt.Columns.Add("rateClose", typeof(double));
                closeDt.Columns.Add("Date", typeof(int));
                closeDt.Columns.Add("Time", typeof(string));
                closeDt.Columns.Add("utcDate", typeof(int));
                closeDt.Columns.Add("utcTime", typeof(int));
                closeDt.Columns.Add("dateTime", typeof(DateTime));
                // Shows the period in brackets, e.g. a close_day of 5 gives "(5)".
                TC_Period = "(" + close_day.Value.ToString() + ")";
                for (int i = 0; i < symbolList.Count; i++)
                {
                    closeDt.Merge(TechFunc.SMA(close_day.Value, this, ChartType, TC_mainCtrl.m_nShowVolumeDivUnit, symbolList[i]), true);
                }
            }

            // All symbols' rateClose values go into setDataLimit together, so every line shares
            // one max/min scale.
            if (closeDt.Rows.Count > 0)
            {
                setDataLimit(closeDt.AsEnumerable().Select(row => row.Field<double>("rateClose")).ToList(), symbolList, ChartType, close_day.Value);//<--計算max與min
            }
        }


        /// <summary>
        /// 繪製技術線
        /// </summary>
        private void DrawData()
        {
            TC_DrawDataUnitH = UnitHeight;

            double unitH = TC_DrawDataUnitH;
            // With no unit height nothing is rebuilt and the canvas keeps what was drawn before.
            if (unitH <= 0) return;

            dScaleMax = TC_scaleMax;

            drawPathList.Clear();
            // A new path per symbol; the line_color stroke is immediately replaced by the color
            // string at the same index, so line_colorStrList needs at least symbolList.Count
            // entries.
            for (int i = 0; i < symbolList.Count; i++)
            {
                drawPathList.Add(new System.Windows.Shapes.Path());
                drawPathList[i].Stroke = line_color;
                drawPathList[i].Stroke = (SolidColorBrush)(new BrushConverter().ConvertFrom(line_colorStrList[i]));
                drawPathList[i].StrokeThickness = line_thickness;
                TC_ScaleInterface.SetPathColorBinding(drawPathList[i]);
            }
            // For a line chart the old scale minimum is reset to 0 and values use two decimals.
            if (ChartType == (int)TechChartType.Line)
            {
                TC_scaleOldMin = 0;
                DecimalCnt = 2;
            }

            // This return comes after drawPathList was rebuilt but before the canvas is cleared,
            // so the old geometry stays visible while drawPathList holds new, empty paths.
            m_count = ViewBarCount;
            if (m_count == 0)//When the Tech_Canvas.ActualWidth is 0, that means the current behavous is from tab1 to tab2(create mainchart and splitter)
                return;
            m_index = ViewBarIndex;

            double oldX = -1, oldY = -1;

            if (!(Tech_Canvas.ActualHeight > 0)) return;
            if (ChartType == (int)TechChartType.Line)
            {
                // Negative view limits stop a line chart from drawing.
                if (TC_viewMax < 0 || TC_viewMin < 0) return;
            }

            if (unitH <= 0) return;
            // Centers each point in its bar; with BarWidth 10 the fourth visible bar (i 3) lands
            // at x 35.
            double xOffset = BarWidth / 2;
            myPathFigureList.Clear();
            myPathGeometryList.Clear();
            // The canvas is emptied once before the loop and each symbol's path is added back at
            // the end of its pass.
            Tech_Canvas.Children.Clear();
            allCloseList.Clear();
            myPathFigureLastList.Clear();
            drawPathLastList.Clear();
            myPathGeometryLastList.Clear();
            for (int symbolListIndex = 0; symbolListIndex < symbolList.Count; symbolListIndex++)
            {
                myPathFigureList.Add(new PathFigure());
                myPathFigureLastList.Add(new PathFigure());
                drawPathLastList.Add(new System.Windows.Shapes.Path());
                myPathGeometryLastList.Add(new PathGeometry());

                myPathGeometryLastList[symbolListIndex].Figures.Add(myPathFigureLast);
                drawPathLastList[symbolListIndex].Data = myPathGeometryLastList[symbolListIndex];
                drawPathLastList[symbolListIndex].IsHitTestVisible = false;
                // Rows for this symbol in closeDt order; after the loop drawDataList holds the
                // last symbol's rows, which TC_ShowInfo then uses for the cursor's y.
                drawDataList = closeDt.AsEnumerable().Where((row) => { return row.Field<string>("symbol") == symbolList[symbolListIndex]; })
                  .Select((row) => { return new drawData() { close = row.Field<double>("close"), rateClose = row.Field<double>("rateClose") }; }).ToList();
                // Stores every close of the symbol, not only the visible ones, so info lookups
                // index by absolute bar number.
                allCloseList.Add(drawDataList.Select(row => row.close).ToList());
                if (drawDataList.Count > 0)
                {
                    int idx = m_index;
                    // idx walks the data from the first visible bar while i counts visible slots
                    // for the x position.
                    for (int i = 0; i < m_count && idx < drawDataList.Count; idx++, i++)
                    {


                        // Stops at the last real bar even if the view has room for more.
                        if (idx < 0 || idx > TotalBarCount - 1)
                            break;

                        double nextYValue = drawDataList[idx].rateClose;

                        // NaN or non-positive values add no segment but i still advances, so the
                        // line runs straight from the previous point to the next positive one.
                        if (double.IsNaN(nextYValue) || !(nextYValue > 0)) continue;

                        double x = oldX = i * (BarWidth) + xOffset;



                        double y = oldY = GetValleTixY(nextYValue, unitH, dScaleMax);
                        // The figure starts at x 0 with the first point's y, so the line begins at
                        // the left edge and runs flat to the first bar's center.
                        if (myPathFigureList[symbolListIndex].Segments.Count == 0)
                            myPathFigureList[symbolListIndex].StartPoint = new Point(0, y); //起始點初始化

                        myPathFigureList[symbolListIndex].Segments.Add(new LineSegment(new Point(x, y), true));

                    }
                }
                myPathGeometryList.Add(new PathGeometry());
                myPathGeometryList[symbolListIndex].Figures.Add(myPathFigureList[symbolListIndex]);
                drawPathList[symbolListIndex].Data = myPathGeometryList[symbolListIndex];
                drawPathList[symbolListIndex].IsHitTestVisible = false;


                // Prevents adding the same path twice to the canvas.
                if (!Tech_Canvas.Children.Contains(drawPathList[symbolListIndex]))
                {
                    Tech_Canvas.Children.Add(drawPathList[symbolListIndex]);
                }

            }
        }


        /// <summary>
        /// Per-bar pair: close is shown as text, rateClose positions the point vertically.
        /// </summary>
        public struct drawData
        {
            public double close;
            public double rateClose;
        }




        /// <summary>
        /// 先不(重新計算)算globaldata來重畫最後一個
        /// </summary>
        public override void TC_RedrawLastBar(string symbol)
        {
            try
            {
                // Updates only the final point of one symbol's line from listKData without
                // recomputing closeDt.
                double unitH = TC_DrawDataUnitH;
                if (unitH <= 0) return;
                if (drawPathList.Count <= 0 || drawPathLastList.Count <= 0 || TC_scaleMax < TC_scaleMin)
                {
                    return;
                }               
                if (symbolList.Count == 0)
                {
                    return;
                }
                // Replaces drawDataList with this symbol's rows, which TC_ShowInfo reads
                // afterwards.
                drawDataList = closeDt.AsEnumerable().Where((row) => { return row.Field<string>("symbol") == symbol; })
                  .Select((row) => { return new drawData() { close = row.Field<double>("close"), rateClose = row.Field<double>("rateClose") }; }).ToList();
                m_index = ViewBarIndex;
                m_count = ViewBarCount;
                if (m_count == 0)
                {
                    return;
                }
                // Acts only when the last bar lies inside the view: with m_index 100 and m_count
                // 50, 160 rows return here while 150 rows go on.
                if (drawDataList.Count > m_index + m_count)
                {
                    return;
                }
                int colorArgsIndex = 0;
                // Finds the symbol's position; if it is absent the index ends at symbolList.Count
                // and the next check returns.
                for (; colorArgsIndex < symbolList.Count; colorArgsIndex++)
                {
                    if (symbolList[colorArgsIndex] == symbol)
                    {
                        break;
                    }
                }
                if (myPathFigureList.Count <= colorArgsIndex)
                {
                    return;
                }

                // On the first call after a draw the final segment moves from the main figure to
                // the last figure, which starts at the new final point of the main figure when
                // more than one segment remains, otherwise at the main figure's StartPoint.
                if (myPathFigureLastList[colorArgsIndex].Segments.Count < 1 && myPathFigureList[colorArgsIndex].Segments.Count > 0)
                {
                    LineSegment lastLineSegment = myPathFigureList[colorArgsIndex].Segments.Last() as LineSegment;
                    myPathFigureList[colorArgsIndex].Segments.Remove(lastLineSegment);
                    myPathFigureLastList[colorArgsIndex].Segments.Add(lastLineSegment);
                    if (myPathFigureList[colorArgsIndex].Segments.Count > 1)
                    {
                        lastLineSegment = myPathFigureList[colorArgsIndex].Segments.Last() as LineSegment;
                        myPathFigureLastList[colorArgsIndex].StartPoint = new Point(lastLineSegment.Point.X, lastLineSegment.Point.Y);
                    }
                    else
                    {
                        myPathFigureLastList[colorArgsIndex].StartPoint = new Point(myPathFigureList[colorArgsIndex].StartPoint.X, myPathFigureList[colorArgsIndex].StartPoint.Y);
                    }

                }

                // Later calls keep the segment's x and only replace its y with the latest
                // RateClose of the symbol's series.
                if (myPathFigureLastList[colorArgsIndex].Segments.Count > 0)
                {



                    double y3 = GetValleTixY(listKData[colorArgsIndex].Last().RateClose, unitH, dScaleMax);
                    double x3 = ((LineSegment)myPathFigureLastList[colorArgsIndex].Segments.Last()).Point.X;
                    myPathFigureLastList[colorArgsIndex].Segments[0] = new LineSegment(new Point(x3, y3), true);

                    // The last stored close is overwritten with the live close, so info text shows
                    // the current value.
                    allCloseList[colorArgsIndex][allCloseList[colorArgsIndex].Count() - 1] = (double)listKData[colorArgsIndex].Last().Close;

                    // The last figure becomes visible through the main path's geometry, because
                    // the paths in drawPathLastList are not placed on the canvas.
                    myPathGeometryList[colorArgsIndex].Figures.Add(myPathFigureLastList[colorArgsIndex]);



                }
            }
            catch (Exception e)
            {
                // Errors are only logged with their stack trace; the line stays as it was.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, e.StackTrace);
            }
        }


        /// <summary>
        /// 取得指標設定資料
        /// </summary>
        public override string TC_GetParameter()
        {
            // Fields are period, color, thickness, price-tag flag and fill flag; SolidColorBrush
            // text is the color string that TC_SetComponent reads back with BrushConverter.
            return string.Format("{0},{1},{2},{3},{4}", close_day.Value, line_color, line_thickness, isShowPriceTag.Number, isFillLine.Number);
        }

        /// <summary>
        /// 設定指標參數
        /// </summary>
        public override void TC_SetComponent(string param)
        {
            // Needs at least two fields; "5,#FFFFFFFF,2,1,0" gives period 5, white, thickness 2
            // and isLastPrice true, while the fill flag stays false because it is only ever set to
            // true here.
            if (param != "")
            {
                string[] p = param.Split(',');
                if (p.Length > 1)
                {
                    int day;
                    // An unparsable period falls back to 1.
                    if (!int.TryParse(p[0], out day)) day = 1;
                    close_day.Value = day;
                    for (int i = 0; i < addinfoItemList.Count; i++)
                    {
                        addinfoItemList[i].line_type = ChartType;
                    }
                    // A bad color or thickness is caught and logged, leaving that field and every
                    // later field unchanged.
                    try
                    {
                        line_color = (SolidColorBrush)((new BrushConverter()).ConvertFrom(p[1]));
                        if (p.Length >= 3)
                        {
                            line_thickness = int.Parse(p[2]);
                            if (p.Length >= 4)
                            {

                                if (p[3] == "1") isLastPrice = true;

                                if (p.Length > 4 && p[4] == "1")
                                    isFillLine.Value = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, ex.StackTrace);
                    }
                }
            }
            // The global price-tag property is created once, keyed by "CLOSE" plus the chart type,
            // with isLastPrice as its default.
            if (isShowPriceTag == null)
            {
                isShowPriceTag = GetGlobalProperty(GlobalSettingType.BooleanProperty, "CLOSE" + ChartType.ToString(),
                    isLastPrice) as BaseProperty<bool>;
            }
        }


        /// <summary>
        /// 關閉前的動作
        /// </summary>
        public override void TC_Close()
        {
            // Clears the close list and table and drops the references to the single-line drawing
            // objects.
            base.TC_Close();
            list_close.Clear();
            closeDt = new DataTable();

            drawPath = null;
            myPathFigure = null;
            myPathGeometry = null;
            myRound = null;
        }
        void clearInfo()
        {
            // Date text is cleared only when the control takes hit tests; in container 2 the
            // marker ellipse is also removed from TC_Tech_Canvas.
            if (this.IsHitTestVisible)
            {
                setDateInfo("", "");
            }
            if (TC_Container == 2)
                TC_Tech_Canvas.Children.Remove(myRound);

        }


        /// <summary>
        /// 內指標調查：是否滑鼠位置線在線上
        /// </summary>
        /// <param name="idx">第幾個實際資料</param>
        /// <param name="P">調查的點</param>
        /// <returns></returns>
        public override bool TC_ValleTixOnLine(int idx, Point P)
        {
            // Reports no hit for every index and point.
            return false;
        }

        /// <summary>
        /// 顯示訊息
        /// </summary>
        public override void TC_ShowInfo(int idx)
        {
            // With no bars the info is cleared instead of shown.
            if (TotalBarCount == 0)
            {
                clearInfo();
                return;
            }
            // These checks keep every index below valid: drawDataList, every allCloseList series
            // and the one-to-one match of info items, series and symbols.
            if (idx >= 0 && idx < closeDt.Rows.Count && idx < TotalBarCount && idx < drawDataList.Count()
                && addinfoItemList.Count() == allCloseList.Count && addinfoItemList.Count() == symbolList.Count
                && allCloseList.All(c => idx < c.Count))
            {
                // Date and time come from the symbol of the first row of closeDt.
                var barData = GetBarData(closeDt.Rows[0]["symbol"].ToString(), idx);
                setDateInfo(barData.Date.ToString(), barData.Time);

                if (TC_row == 0)
                {
                    List<double> resultList = new List<double>();
                    // x is the bar center minus the gap; with BarWidth 10, BarGap 2, idx 105 and
                    // ViewBarIndex 100 it is 10 * 5.5 - 2 = 53.
                    int currIndex = idx - ViewBarIndex;
                    double resultX = (BarWidth * (currIndex + .5)) - BarGap;
                    resultList.Add(resultX);
                    double resultY = GetValleTixY(drawDataList[idx].rateClose, UnitHeight, dScaleMax);
                    resultList.Add(resultY);
                    // Only the first row sends the cursor point to the main control.
                    Func.SendMessage(this, Define.MessageType.Rule, resultList, TC_mainCtrl.TC_MoveByClose);

                }
                for (int i = 0; i < symbolList.Count; i++)
                {
                    string symbolName = Util.GetSymbolName(symbolList[i]);               
                    var instrumentInfov = Util.GetInstrumentInfo(symbolList[i]);
                    if (!string.IsNullOrWhiteSpace(symbolName))
                    {                      
                        if (symbolList[i].EndsWith(".HOT"))
                        {
                            string month = instrumentInfov.HotMonth.Split('.').Last();
                            symbolName = symbolName.Replace("HOT", month + " *");
                        }
                    }
                    addinfoItemList[i].text_title.Text = symbolName;
                    // The Tag set here is what RemoveSymbol matches against to find the item.
                    addinfoItemList[i].text_title.Tag = symbolList[i];
                    addinfoItemList[i].C0 = TransValueFormat(allCloseList[i][idx], symbolList[i]);

                }
            }
            else
            {
                clearInfo();
            }
        }

        public string GetRandomColor()
        {
            string colorName;
            int idx;
            var availableColorLists = TempColors.GetAvailableColorList();
            // Draws colors from the available list, seeding a new Random from the current ticks on
            // each pass, until one not used by another line is found.
            do
            {
                idx = new Random((int)DateTime.Now.Ticks).Next(availableColorLists.Count);
                colorName = availableColorLists[idx].Color.ToString();
            }
            while (line_colorStrList.Contains(colorName));

            return colorName;
        }

        public override void RemoveSymbol(string symbol)
        {
            string tstr = "";
            string allsymbols = string.Empty;
            // An item the cursor never showed has no Tag yet; it gets the symbol TC_ShowInfo
            // would give it, from the same position.
            for (int i = 0; i < addinfoItemList.Count() && i < symbolList.Count; i++)
            {
                addinfoItemList[i].text_title.Tag ??= symbolList[i];
            }
            // Removing by position drops the color and the info item at the same index, keeping
            // both lists aligned; symbolList is not changed here.
            for (int i = 0; i < addinfoItemList.Count(); i++)
            {
                if (addinfoItemList[i].text_title.Tag.ToString() == symbol)
                {
                    line_colorStrList.RemoveAt(i);
                    addinfoItemList.RemoveAt(i);
                    for (int j = 0; j < line_colorStrList.Count; j++)
                    {
                        if (tstr.Length == 0)
                        {
                            tstr = line_colorStrList[j].ToString();
                        }
                        else
                        {
                            tstr += "," + line_colorStrList[j].ToString();
                        }
                    }
                    break;
                }
            }

            // The symbol list is rebuilt from the info items' Tag values, which TC_ShowInfo or the
            // loop above sets.
            for (int i = 0; i < addinfoItemList.Count(); i++)
            {
                if (allsymbols == string.Empty)
                    allsymbols = addinfoItemList[i].text_title.Tag.ToString();
                else
                {
                    allsymbols += "," + addinfoItemList[i].text_title.Tag.ToString();
                }
            }

            // Persists the remaining symbols and colors with the current interval index.
            Func.SendMessage(FindParentUserControl1(this), Define.MessageType.Rule, allsymbols + "|" + tstr + "|" + ((UserControl1)FindParentUserControl1(this)).cboMinsType.SelectedIndex.ToString(), "DockTrader_WriteUserSetting");
        }


        public static DependencyObject FindParentUserControl1(DependencyObject child)
        {

            // Walks up the visual tree one parent at a time, matching by full type name, and
            // returns null at the root; callers cast the result to UserControl1 and use it
            // directly.
            var parent = VisualTreeHelper.GetParent(child);

            if (parent == null)
            {
                return null;
            }

            if (parent.GetType().ToString() == "MelneTec.UserControl1")
            {
                return parent;
            }

            return FindParentUserControl1(parent);
        }



        /// <summary>
        /// False until TC_AddInfoItemList has created as many items as stored symbols; while false,
        /// stored colors are read from the DataContext.
        /// </summary>
        public bool bLoaded = false;
    }
}
