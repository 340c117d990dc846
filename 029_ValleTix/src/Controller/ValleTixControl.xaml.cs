/*
 * Hosts a chart surface that stacks ValleTixContainer rows in a grid, with splitters between them.
 * A canvas overlay carries a crosshair made of two lines moved by TranslateTransforms.
 * setMainControl must be called first: it stores the MultiMainControl, sizes the scale border, may
 * build rows and register framework messages, and binds colours. Most other members dereference
 * mainControl. The containers call canvas_MouseEnter, canvas_MouseMove and canvas_MouseLeave,
 * which update the crosshair, the shared oldX and the info shown. OnFrameworkMessageEx moves the
 * crosshair and toggles the loading indicator. TC_Clear unregisters every message, clears all rows
 * and nulls the crosshair parts and mainControl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ValleTix.Components;
using ValleTix.Components.Base;
using ValleTix.Container;
using I4Framework;
using System.Windows.Data;
using System.Data;

namespace ValleTix.Controller
{
    /// <summary>
    /// ValleTixControl.xaml 的互動邏輯
    /// </summary>
    public partial class ValleTixControl : UserControl, ValleTixControlInterface
    {
        /// <summary>
        /// Written only in the zero-size branch of UserControl1_SizeChanged.
        /// </summary>
        private double old_width = 0;
        private double old_height = 0;

        /// <summary>
        /// The tooltip ShowInfo fills while the left button is held in itype 2.
        /// </summary>
        private ToolTip InFoBox = new ToolTip();
        //位移線
        private Line lineV = new Line();
        public MultiMainControl mainControl;
        private Line lineH = new Line();

        //預設宣告位移角度
        private TranslateTransform ttV = new TranslateTransform(0, 0);
        /// <summary>
        /// Shared with every container and with mainControl by addContainer, so ttH.Y set here
        /// moves the horizontal line seen in all of them.
        /// </summary>
        private TranslateTransform ttH = new TranslateTransform(0, 0);
        public string s_loadPath = "";
        /// <summary>
        /// Each name passed to regMessage, kept so that TC_Clear can unregister it.
        /// </summary>
        private List<string> regMsgList = new List<string>();
        /// <summary>
        /// The last crosshair x in whole canvas pixels, or the canvas width after a resize or a
        /// mouse leave. Every bar index here is derived from it.
        /// </summary>
        private long oldX;

        // 標頭用
        public int itype { get; set; }
        public int iContainerType { get { return itype; } set { itype = value; } }
        /// <summary>
        /// Write-only. The width goes to the left scale border when mainControl says the scale is
        /// on the left, otherwise to the right one, including when mainControl is null.
        /// </summary>
        public double BorderScaleWidth
        {
            set
            {
                if (mainControl != null && mainControl.TC_isLeftScalse)
                    border_scalse_L.Width = value;
                else
                    border_scalse_R.Width = value;
            }
        }
        private int symbolCount = 0;
        /// <summary>
        /// The bar under oldX. For example, oldX 125 with a bar width of 10 gives 12.5, truncated
        /// to 12; with TC_ViewBarIndex 300 the result is 312.
        /// </summary>
        public int GetMouseIdx
        {
            get {
                return (int)(oldX / mainControl.TC_BarWidth) + mainControl.TC_ViewBarIndex;
            }
        }

        #region 初始化
        public ValleTixControl()
        {
            InitializeComponent();
            // The right scale width stays 65 until setMainControl applies TC_ScalseWidth.
            border_scalse_R.Width = 65;
            //滑鼠線條
            lineV.Stroke = (SolidColorBrush)Brushes.LightGray;
            lineV.StrokeThickness = 1;

            lineV.RenderTransform = ttV;

            lineH.Stroke = (SolidColorBrush)Brushes.LightGray;
            lineH.StrokeThickness = 1;

            lineH.RenderTransform = ttH;
            canvas_crossLine.Children.Add(lineV);
            canvas_crossLine.Children.Add(lineH);
            loadingIndicator.GifSource = "pack://siteoforigin:,,,/" + I4Framework.Prop.AppDictionariesAPath + "Images/loading2.gif";
            loadingIndicator.Visibility = Visibility.Collapsed;
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Notify, this, new string[] { "Loading Hidden" });
            this.SizeChanged += new SizeChangedEventHandler(UserControl1_SizeChanged);
            canvas_crossLine.SizeChanged += new SizeChangedEventHandler(canvas_crossLine_SizeChanged);
            grid.MouseWheel += new MouseWheelEventHandler(grid_MouseWheel);
        }

        //調整大小
        void UserControl1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (old_width == e.NewSize.Width && old_height == e.NewSize.Height)
                return;
            // A size of zero in both dimensions is recorded and otherwise ignored. Only a real
            // size updates the scale width and stretches the lines over the canvas.
            if (e.NewSize.Width == 0 && e.NewSize.Height == 0)
            {
                old_width = e.NewSize.Width;
                old_height = e.NewSize.Height;
                return;
            }
            if (mainControl != null)
            {
                mainControl.TC_SetScaleWidth(canvas_crossLine.ActualWidth);
                lineH.X2 = canvas_crossLine.ActualWidth;
                lineV.Y2 = canvas_crossLine.ActualHeight;
            }
        }

        /// <summary>
        /// Sets oldX to the new width truncated to whole pixels, so the index then points at the
        /// bar at the right edge. Info is refreshed only when K data is ready. For example, widths
        /// 800.2 and 800.7 both give 800, and the second call is skipped.
        /// </summary>
        void canvas_crossLine_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            long x = (long)e.NewSize.Width;
            
            if (oldX == x)
                return;
            if (e.NewSize.Width > 0)
            {
                oldX = x;

                //如果不是歷史資料,則不更新
                if (mainControl != null && mainControl.TC_IsKDataReady)
                {
                    showInfo();
                }
            }
            
        }

        void grid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A positive delta adds -10 to TC_KeyRL; zero or a negative delta adds 10.
            if (e.Delta > 0)
                mainControl.TC_KeyRL.Add(-10);
            else
                mainControl.TC_KeyRL.Add(10);
            // While the mouse is inside, the first container's move handler is replayed after the
            // scroll has been processed, so the crosshair info follows the shifted bars.
            // grid.Children[0] must be a ValleTixContainer.
            if (mainControl.TC_MOUSEIN)
               this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    (ThreadStart)delegate()
                    {
            ((ValleTixContainer)grid.Children[0]).ValleTixContainer_MouseMove(null, null);
                    });
            
        }

        public void showInfo()
        {
            // Uses the same index formula as GetMouseIdx. Time info is added only for itype 2
            // while TC_DrawLineType is not -2.
            int nIndex = (int)(oldX / mainControl.TC_BarWidth) + mainControl.TC_ViewBarIndex;
            mainControl.TC_ShowInfo(nIndex);
            //移動線處理時間
            if (itype == 2 && mainControl.TC_DrawLineType != -2)
                mainControl.TC_ShowTimeInfo(nIndex);
        }

        /// <summary>
        /// mainCtrl must be a MultiMainControl, because it is used right after the as-cast.
        /// </summary>
        public void setMainControl(object mainCtrl, int type = 0)
        {
            mainControl = mainCtrl as MultiMainControl;
            // Only one scale border keeps a width and stays visible, on the side TC_isLeftScalse
            // selects.
            if (!mainControl.TC_isLeftScalse)
            {
                this.border_scalse_R.Width = mainControl.TC_ScalseWidth;
                this.border_scalse_L.Width = 0;
                this.border_scalse_L.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.border_scalse_R.Width = 0;
                this.border_scalse_R.Visibility = System.Windows.Visibility.Collapsed;
                this.border_scalse_L.Width = mainControl.TC_ScalseWidth;
            }

            // Here the scale width is the canvas width minus 10, while UserControl1_SizeChanged
            // later passes the full width.
            mainControl.TC_SetScaleWidth(canvas_crossLine.ActualWidth - 10);
            // Type 0 builds TC_ValleTixRowCount rows and registers messages. Any other type leaves
            // the grid and subscriptions untouched.
            if (type == 0)
            {
                loadValleTix(mainControl.TC_ValleTixRowCount);

            }
            // The stroke of both crosshair lines and the grid background are tied to global
            // setting keys.
            mainControl.TC_SetGlobalBinding(lineH, Line.StrokeProperty, GlobalSettingKey.CrossLineColor, null);
            mainControl.TC_SetGlobalBinding(lineV, Line.StrokeProperty, GlobalSettingKey.CrossLineColor, null);
            mainControl.TC_SetGlobalBinding(grid, Grid.BackgroundProperty, GlobalSettingKey.ChartBackground, null);

        }

        /// <summary>
        /// 根據tech名稱和列數  載入相對應的Container
        /// </summary>
        /// <param name="rowcount">行數</param>
        public void loadValleTix(int rowcount)
        {
            // Does nothing without mainControl. Otherwise it adds rowcount rows, then registers
            // the five message groups OnFrameworkMessageEx handles.
            if (mainControl == null)
                return;
            for (int i = 0; i < rowcount; i++)
                addRow(true);
            regMessage(mainControl.TC_GroupName);
            regMessage(mainControl.TC_TechDataReady);
            regMessage(mainControl.TC_ZoomIn);
            regMessage(mainControl.TC_StatusChange);
            regMessage(mainControl.TC_MoveByClose);
        }

        /// <summary>
        /// Indicator rows the user set for this chart ("row entries" joined by ';'); when empty,
        /// each row restores its saved file or the default layout.
        /// </summary>
        public string strUserValleTixIndexString = "";

        /// <summary>
        /// Skips the splitters. Children are only appended, so this order is the top-to-bottom row
        /// order that the joins and First/Last rely on.
        /// </summary>
        private IEnumerable<ValleTixContainer> Containers { get { return grid.Children.OfType<ValleTixContainer>(); } }

        /// <summary>
        /// Rows of the grid: containers at even rows, each later one below a splitter row.
        /// </summary>
        public int TC_GetRowCount { get { return grid.RowDefinitions.Count; } }

        /// <summary>
        /// Adds an indicator row below the others and fills it with its indicators.
        /// </summary>
        public void addRow(bool isLoad)
        {
            // Every row after the first adds an Auto-height definition holding a 3-pixel splitter,
            // then a star-height one. addContainer then places the new container in the last
            // definition, below the splitter.
            if (grid.Children.Count > 0)
            {
                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                GridSplitter splitter = new GridSplitter() { Height = 3, HorizontalAlignment = HorizontalAlignment.Stretch };
                Grid.SetRow(splitter, grid.RowDefinitions.Count - 1);
                grid.Children.Add(splitter);
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            }
            ValleTixContainer element = addContainer(isLoad);
            // A user index string takes precedence over the status saved under s_loadPath.
            if (!string.IsNullOrEmpty(strUserValleTixIndexString))
                element.RestoreUserValleTixIndex(strUserValleTixIndexString);
            else
                element.RestoreStatus(s_loadPath);
        }

        public void saveTechRow(string spath)
        {
            // Each row saves itself to spath. The row count is stored back so that loadValleTix
            // rebuilds the same number of rows.
            foreach (ValleTixContainer container in Containers)
                container.SaveStatus(spath);
            mainControl.TC_ValleTixRowCount = Containers.Count();
        }

        public string GetDefaultValleTix()
        {
            // One entry per row, joined with ';' in row order.
            return string.Join(";", Containers.Select(c => c.GetDefaultValleTix()));
        }

        public string GetUserValleTixIndexString()
        {
            return string.Join(";", Containers.Select(c => c.GetUserValleTixIndexString()));
        }

        /// <summary>
        /// An indicator of chart type 0 goes onto the main chart, any other onto the last row.
        /// </summary>
        public void AddTechIndex(ListBoxItem item)
        {
            (item.Tag.ToString().StartsWith("0") ? Containers.First() : Containers.Last()).AddTechIndex(item);
        }

        #endregion

        private ValleTixContainer addContainer(bool isLoad)
        {
            // The container gets the shared ttH before Init and is added to the grid after it.
            ValleTixContainer element = new ValleTixContainer();
            element.ttH = ttH;
            mainControl.ttH = ttH;


            Grid.SetRow(element, grid.RowDefinitions.Count - 1);
            // rowIndex records the same grid row the container is placed in.
            element.rowIndex = grid.RowDefinitions.Count - 1;

            element.Init(mainControl as MainControlInterface, mainControl, this);

            grid.Children.Add(element);
            return element;
        }

        public void regMessage(string strMsg)
        {
            Func.RegisterMessage(this, strMsg, false);
            regMsgList.Add(strMsg);
        }

        #region 事件

        public void canvas_MouseEnter()
        {
            // TC_MOUSEIN is what grid_MouseWheel checks before replaying the mouse move.
            mainControl.TC_MOUSEIN = true;

            changeMouse();
            // In cross modes (TC_DrawLineType 0 or -1), or for itype 1, both lines are stretched
            // over the whole canvas and shown. itype 2 also shows time info for the bar at oldX
            // and the headers.
            if (mainControl.TC_DrawLineType == 0 || mainControl.TC_DrawLineType == -1 || itype == 1)
            {
                lineH.X1 = 0;
                lineH.X2 = canvas_crossLine.ActualWidth;
                lineH.Visibility = System.Windows.Visibility.Visible;
                lineV.Y1 = 0;
                lineV.Y2 = canvas_crossLine.ActualHeight;
                lineV.Visibility = System.Windows.Visibility.Visible;
                if (itype == 2)
                {
                    int nIndex = (int)(oldX / mainControl.TC_BarWidth) + mainControl.TC_ViewBarIndex;
                    mainControl.TC_ShowTimeInfo(nIndex);
                    showInfoItem(true);
                }
            }

        }



        #region Func.RegisterMessage的接receiver
        //接受技術線的訊息
        public void OnFrameworkMessageEx(object sender,
         I4Framework.Define.MessageType MsgType,
         object MsgData,
         object Group)
        {
            // Messages arriving before setMainControl, or after TC_Clear, are ignored.
            if (mainControl == null)
                return;
            try
            {

                string strGroup = Group as string;
                // A MoveByClose message with a two-value list moves the crosshair. Messages of any
                // other length are ignored.
                if (strGroup == mainControl.TC_MoveByClose)
                {
                    List<double> lpoint = MsgData as List<double>;
                    if (lpoint != null && lpoint.Count == 2)
                    { cross_Move(lpoint); }
                }
                else if (strGroup == mainControl.TC_GroupName)
                {
                    if (MsgData.ToString() == mainControl.TC_StartQueryKData)
                    {
                        loadingIndicator.Visibility = System.Windows.Visibility.Visible;
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Notify, this, new string[] { "Loading Visible" });

                    }
                    else if (MsgData.ToString() == mainControl.TC_EndQueryKData)
                    {
                        // The end of a K-data query hides the loading indicator only when
                        // TC_rerecordSymbol is empty.
                        if (mainControl.TC_rerecordSymbol.Count == 0) {
                            loadingIndicator.Visibility = System.Windows.Visibility.Collapsed;
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Notify, this, new string[] { "Loading Hidden" });
                            symbolCount = 0;
                        }
                        
                    }
                    else if ((MsgData.ToString() == mainControl.TC_CloseLoading) || (MsgData.ToString() == mainControl.M_OnQuoteDataEnd))
                    {
                        //指標資料抓取處理完畢
                        loadingIndicator.Visibility = System.Windows.Visibility.Collapsed;
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Notify, this, new string[] { "Loading Hidden" });
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Fatal, this, ex.StackTrace);
            }
        }

        //更新十字線位移
        public void cross_Move(List<double> lpoint)
        {
            // Only lpoint[0] is used. lineV.X1 is not changed in this class, so the test skips
            // only an x equal to it (0 for a new Line).
            if (lineV.X1 != lpoint[0])
            {
                oldX = (long)lpoint[0];
                ttV.X = lpoint[0];
            }
        }

        #endregion


        /// <summary>
        /// 改變滑鼠模式
        /// </summary>
        private void changeMouse()
        {
            // itype 1 keeps its cursor. The cursor work is deferred through the dispatcher and
            // applies only to containers that already hold charts.
            if (itype == 1)
                return;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                (ThreadStart)delegate()
            {
                // In cross modes the foundation gets the line command. The cursor is hidden in
                // mode 0, where the crosshair stands in for it, and is an arrow in mode -1.
                if (mainControl.TC_DrawLineType == 0
                    || mainControl.TC_DrawLineType == -1)
                {
                    foreach (var child in grid.Children)
                    {

                        ValleTixContainer container = child as ValleTixContainer;

                        if (container != null && container.M_Charts.Children.Count > 0)
                        {
                            container.foundation.TC_LineCommand(mainControl.TC_DrawLineType);
                            if (mainControl.TC_DrawLineType == 0)
                            {
                                container.M_Charts.Cursor = Cursors.None;
                            }
                            else
                            {
                                container.M_Charts.Cursor = Cursors.Arrow;

                            }

                        }
                    }
                }
                else
                {
                    // Any other mode hides the crosshair. It uses a pen cursor for positive modes
                    // and an arrow for negative ones.
                    showCross(false);
                    Cursor cursor = Cursors.Pen;
                    if (mainControl.TC_DrawLineType < 0)
                    {
                        cursor = Cursors.Arrow;
                    }
                    foreach (var child in grid.Children)
                    {
                        ValleTixContainer container = child as ValleTixContainer;

                        if (container != null && container.M_Charts.Children.Count > 0)
                        {

                            container.foundation.TC_LineCommand(mainControl.TC_DrawLineType);

                            container.M_Charts.Cursor = cursor;

                        }
                    }

                }
            });
        }
        //顯示十字線
        public void showCross(bool m_visible, bool isDrag=false)
        {
            // During a drag the vertical line keeps whatever visibility it has; hiding always
            // hides both lines.
            if (m_visible)
            {
                if (!isDrag)
                    lineV.Visibility = System.Windows.Visibility.Visible;
                lineH.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                lineV.Visibility = System.Windows.Visibility.Hidden;
                lineH.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        //顯示標頭
        public void showInfoItem(bool isvisible)
        {
            // Forwards to every container row and skips the splitters.
            foreach (var child in grid.Children)
            {
                ValleTixContainer container = child as ValleTixContainer;

                if (container != null)
                {
                    container.showInfoItem(isvisible);
                }
            }
        }
        /// <summary>
        /// Closes the info tooltip and clears TC_MOUSEIN. The info then falls back to the last
        /// visible bar: for example, a view index of 300 with 100 bars shown gives 300 + 100 - 1 =
        /// 399.
        /// </summary>
        public void canvas_MouseLeave()
        {
            InFoBox.IsOpen = false;

            mainControl.IsMoveView = true;
            mainControl.TC_MOUSEIN = false;
            if (itype == 2)
            {
                lineV.Visibility = System.Windows.Visibility.Hidden;
                lineH.Visibility = System.Windows.Visibility.Hidden;
                if (mainControl.TC_isNormalType)
                {
                    // Resetting oldX to the canvas width keeps later index calculations at the
                    // right edge, in step with the bar shown.
                    oldX = (long)(canvas_crossLine.ActualWidth);
                    mainControl.TC_ShowInfo(mainControl.TC_ViewBarIndex + mainControl.TC_ViewBarCount - 1);
                }
                mainControl.TC_ShowTimeInfo(-1);
                // Outside normal type, itype 2 hides the headers and passes -1 to the second chart
                // child of the first row, if that child is a TechInterface.
                if (grid.Children.Count > 0 && !mainControl.TC_isNormalType) {
                    showInfoItem(false);
                    var techcontroller = grid.Children[0] as ValleTixContainer;
                    if (techcontroller.M_Charts.Children.Count > 1)
                    {
                        var container = techcontroller.M_Charts.Children[1] as TechInterface;
                        if (container != null)
                        {
                            container.TC_ShowInfo(-1);
                        }
                    }
                }
            }
            else if (mainControl.TC_DrawLineType == 0 || itype == 1)
            {
                lineV.Visibility = System.Windows.Visibility.Hidden;
                lineH.Visibility = System.Windows.Visibility.Hidden;
                oldX = (long)(canvas_crossLine.ActualWidth);
                mainControl.TC_ShowInfo(mainControl.TC_ViewBarIndex + mainControl.TC_ViewBarCount - 1);
            }
            else if (mainControl.TC_DrawLineType == -1)
            {
                mainControl.TC_ShowInfo(mainControl.TC_ViewBarIndex + mainControl.TC_ViewBarCount - 1);
            }

        }

        public void canvas_MouseMove()
        {
            // The handler is detached on every move and re-added only on the itype 2 path, so at
            // most one subscription exists.
            this.MouseLeftButtonDown -= new MouseButtonEventHandler(SetInfo_MouseLeftButtonDown);
            if (itype == 0 || mainControl.TC_isNormalType)
            {
                // In drawing modes, for itype 0 or normal type, only the foundation flag is set,
                // and the crosshair does not follow the mouse.
                if (mainControl.TC_DrawLineType > 0 || mainControl.TC_DrawLineType < -1)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    (ThreadStart)delegate()
                    {
                        foreach (UIElement child in grid.Children)
                        {
                            try
                            {
                                ValleTixContainer container = child as ValleTixContainer;
                                if (container != null)
                                {
                                    container.foundation.isFoundation = true;
                                }

                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Fatal, this, ex.StackTrace);
                            }

                        }

                    });


                    return;
                }
            }
            Point p1 = Mouse.GetPosition(canvas_crossLine);
            // Outside itype 2, the crosshair follows the mouse directly. The vertical line moves
            // only in cross mode 0 or for itype 1, and the horizontal line always moves.
            if (itype != 2)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                   (ThreadStart)delegate()
                   {
                       foreach (UIElement child in grid.Children)
                       {
                           try
                           {
                               ValleTixContainer container = child as ValleTixContainer;
                               if (container != null)
                               {
                                   container.foundation.isFoundation = true;
                               }

                           }
                           catch (Exception ex)
                           {
                               I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Fatal, this, ex.StackTrace);
                           }

                       }
                   });
                InFoBox.IsOpen = false;

                if (mainControl.TC_DrawLineType == 0 || itype == 1)
                    ttV.X = p1.X;
                ttH.Y = p1.Y;
                return;
            }
            // itype 2 clears the foundation flag instead. It records the mouse bar in ShowIdx and
            // oldX, then refreshes info through showInfo.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                (ThreadStart)delegate()
                {
                    foreach (UIElement child in grid.Children)
                    {
                        try
                        {
                            ValleTixContainer container = child as ValleTixContainer;
                            if (container != null)
                            {
                                container.foundation.isFoundation = false;
                            }

                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Fatal, this, ex.StackTrace);
                        }

                    }
                });

            this.MouseLeftButtonDown += new MouseButtonEventHandler(SetInfo_MouseLeftButtonDown);


            mainControl.IsMoveView = false;
            mainControl.ShowIdx = GetMouseIdx;
            ttH.Y = p1.Y;

            oldX = (long)p1.X;

            showInfo();
        }
        private void SetInfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The tooltip shows info for the bar at oldX. Move and button-up handlers are added so
            // the tooltip follows while the button is held.
            int nIndex = (int)(oldX / mainControl.TC_BarWidth) + mainControl.TC_ViewBarIndex;
            ShowInfo(mainControl.GetValleTixInfo(nIndex));
            this.MouseMove += new MouseEventHandler(SetInfo_MouseMoveButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(SetInfo_MouseLeftButtonUp);
        }

        private void ShowInfo(string content)
        {
            // content is read as a first line of time, then one "name:value" line per symbol.
            // Empty content, or fewer than two lines, shows nothing.
            if (content.Length == 0)
                return;
            if (InFoBox == null)
            {
                InFoBox = new ToolTip();
            }

            InFoBox.Style = this.Resources["MelneTec_InFoBox"] as Style;

            Point point = Mouse.GetPosition(this);
            Point screenPoint = this.PointToScreen(point);
            InFoBox.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
            // The offset is the screen point plus 10, divided by the DPI factor to get
            // device-independent units. For example, at a factor of 1.5 a screen x of 610 becomes
            // 620 / 1.5 ≈ 413.3.
            InFoBox.HorizontalOffset = screenPoint.X + 10;
            InFoBox.VerticalOffset = screenPoint.Y + 10;

            Matrix m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
            double dpiWidthFactor = m.M11;
            double dpiHeightFactor = m.M22;


            InFoBox.HorizontalOffset = InFoBox.HorizontalOffset / dpiWidthFactor;
            InFoBox.VerticalOffset = InFoBox.VerticalOffset / dpiHeightFactor;

            string[] strs = content.Split('\n');
            if (strs.Count() < 2)
                return;
            DataTable symbolTable = new DataTable();
            symbolTable.Columns.Add("SymbolCName", typeof(string));
            symbolTable.Columns.Add("SymbolClose", typeof(string));
            for (int i = 1; i < strs.Count(); i++)
            {
                string cname = strs[i].Split(':')[0];
                string sclose = strs[i].Split(':')[1];
                // A tab is appended to each name, and the value is kept as text.
                symbolTable.Rows.Add((cname + "\t"), sclose);

            }

            CollectionViewSource _SymbolCloseToolTip = (CollectionViewSource)this.FindResource("SymbolCloseToolTip");


            Binding regulationGroupViewSourceBinding = new Binding();

            regulationGroupViewSourceBinding.Source = new DataView(symbolTable);
            // The rows reach the tooltip through the SymbolCloseToolTip CollectionViewSource
            // resource, whose Source is bound to a DataView of the table.
            BindingOperations.SetBinding(_SymbolCloseToolTip, CollectionViewSource.SourceProperty,
                regulationGroupViewSourceBinding);



            if (!string.IsNullOrWhiteSpace(content))
            {
                InFoBox.IsOpen = true;
            }
            // Searched after IsOpen is set; the first TextBlock found in the tooltip receives the
            // time line.
            TextBlock Time = FindVisualChild<TextBlock>(InFoBox);
            Time.Text = strs[0].ToString();
        }

        private void SetInfo_MouseMoveButtonDown(object sender, MouseEventArgs e)
        {
            int nIndex = (int)(oldX / mainControl.TC_BarWidth) + mainControl.TC_ViewBarIndex;
            ShowInfo(mainControl.GetValleTixInfo(nIndex));
        }
        private void SetInfo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button stops the tooltip from following the mouse and closes it.
            this.MouseMove -= new MouseEventHandler(SetInfo_MouseMoveButtonDown);
            InFoBox.IsOpen = false;
        }

        /// <summary>
        /// Every registered message is unregistered and every row is cleared before the grid is
        /// emptied. The lines, transforms and mainControl are nulled, so crosshair and mouse
        /// members cannot run afterwards.
        /// </summary>
        public void TC_Clear(int type = 0)
        {
            foreach (string msg in regMsgList)
            {
                Func.UnRegisterMessage(this, msg);
            }
            foreach (UIElement child in grid.Children)
            {
                ValleTixContainer container = child as ValleTixContainer;
                if (container != null)
                {
                    container.TC_Clear();
                }
            }
            grid.Children.Clear();
            lineV = null;
            lineH = null;
            ttV = null;
            ttH = null;
            mainControl = null;

        }


        /// <summary>
        /// Lazy depth-first walk of the visual tree: each match is yielded before its own
        /// descendants and before its later siblings. A null root yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
        }
        /// <summary>
        /// Returns the first match in that order, or null when there is none.
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            foreach (childItem child in FindVisualChildren<childItem>(obj))
            {
                return child;
            }

            return null;
        }
        #endregion
    }
}
