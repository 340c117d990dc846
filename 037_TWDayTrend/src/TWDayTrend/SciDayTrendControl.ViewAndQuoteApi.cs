using I4Framework;
using static I4Framework.Define;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using LormeLinAdvAPILib;
using Xceed.Wpf.Toolkit;

namespace TWDayTrend
{
    public partial class SciDayTrendControl : UserControl, INotifyPropertyChanged, IDisposable, System.Windows.Markup.IComponentConnector
    {
        public class StrokePaletteProvider : IStrokePaletteProvider
        {
            private IDataSeries<DateTime, long> _theSourceData;
            private SciDayTrendControl SciUc;
            public StrokePaletteProvider(SciDayTrendControl uc)
            {
                SciUc = uc;
            }
            public void OnBeginSeriesDraw(IRenderableSeries series)
            {
                _theSourceData = series.DataSeries as IDataSeries<DateTime, long>;
            }

            public Color? OverrideStrokeColor(IRenderableSeries series, int index, IPointMetadata metadata)
            {
                try
                {
                    if (_theSourceData != null)
                    {
                        index = index - 1;
                        if (index < 0)
                        {
                            index = 0;
                        }
                        if (_theSourceData.YValues[index] > SciUc.ReferencePrice)
                        {
                            return (Func.GetResource("DockQuote_FG_Up", null) as SolidColorBrush).Color;
                        }
                        else if (_theSourceData.YValues[index] < SciUc.ReferencePrice)
                        {
                            return (Func.GetResource("DockQuote_FG_Down", null) as SolidColorBrush).Color;
                        }
                        else
                        {
                            return (Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush).Color;
                        }
                    }
                    else
                    {
                        return (Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush).Color;
                    }
                }
                catch (Exception e)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, $"{e.Message}{Environment.NewLine}{e.StackTrace}");
                    return (Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush).Color;
                }
            }
        }

        public class SpreadPaletteProvider : IStrokePaletteProvider, IFillPaletteProvider
        {
            private IDataSeries<DateTime, long> _theSourceData;
            public SpreadPaletteProvider()
            {
            }
            public void OnBeginSeriesDraw(IRenderableSeries series)
            {
                _theSourceData = series.DataSeries as IDataSeries<DateTime, long>;
            }

            public Brush OverrideFillBrush(IRenderableSeries rSeries, int index, IPointMetadata metadata)
            {
                try
                {
                    if (_theSourceData != null)
                    {
                        if (_theSourceData.YValues[index] >= 0)
                        {
                            return (Func.GetResource("TWDayTrend.Spread.Up", null) as SolidColorBrush);
                        }
                        else
                        {
                            return (Func.GetResource("TWDayTrend.Spread.Down", null) as SolidColorBrush);
                        }
                    }
                }
                catch (Exception e)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, $"{e.Message}{Environment.NewLine}{e.StackTrace}");
                }
                return (Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush);
            }

            public Color? OverrideStrokeColor(IRenderableSeries series, int index, IPointMetadata metadata)
            {
                try
                {
                    if (_theSourceData != null)
                    {
                        if (_theSourceData.YValues[index] >= 0)
                        {
                            return (Func.GetResource("TWDayTrend.Spread.Up", null) as SolidColorBrush).Color;
                        }
                        else
                        {
                            return (Func.GetResource("TWDayTrend.Spread.Down", null) as SolidColorBrush).Color;
                        }
                    }
                }
                catch (Exception e)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, $"{e.Message}{Environment.NewLine}{e.StackTrace}");
                }
                return (Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush).Color;
            }
        }

        #region reset

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify([CallerMemberName] string propName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        private void HideSpotTrend()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    columnSeriesDayTrendSpread.DataSeries = null;
                    LineSeriesSpot.DataSeries = null;
                    SeriesValueModifier.SetIncludeSeries(LineSeriesSpot, false);
                    RowSciSpread.Height = new GridLength(0);
                    sciChartSurfaceSpread.Visibility = Visibility.Collapsed;
                    LineSeriesSpot.Visibility = Visibility.Collapsed;
                    spotInfoPanel.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", I4Framework.Define.LogStatus.Error);
                }
            }));
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            SeriesInfoGrid.Visibility = Visibility.Collapsed;
        
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            SeriesInfoGrid.Visibility = Visibility.Visible;
        }

        private void tbSymbolNameContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ArrangeSymbolName();
        }

        private void chartSplitter_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            direction = 0;
        }

        private void chartSplitter_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            if (e.VerticalChange < 0)
            {
                direction = -1;   
            }
            else if (e.VerticalChange > 0)
            {
                direction = 1;
            }
            WriteLog($"{e.VerticalChange}", LogStatus.Info);
            if ((direction == 1 && e.VerticalChange > 0) || (direction == -1 && e.VerticalChange < 0) || (direction == 0))
            {
                if (sender is FrameworkElement f)
                {
                    double minHeight = 0.6;
                    double delta = 0.005;
                    if (f.Name == chartSplitter1.Name)
                    {
                        if (_isShowSpotTrend)
                        {
                            double topRowHeight = RowSciSpread.Height.Value - e.VerticalChange * delta;
                            double bottomRowHeight = RowSciMain.Height.Value + e.VerticalChange * delta;

                            if (topRowHeight <= minHeight)
                            {
                                topRowHeight = minHeight;
                                bottomRowHeight = (RowSciSpread.Height.Value + RowSciMain.Height.Value) - minHeight;
                            }

                            if (bottomRowHeight <= minHeight)
                            {
                                bottomRowHeight = minHeight;
                                topRowHeight = (RowSciSpread.Height.Value + RowSciMain.Height.Value) - minHeight;
                            }
                            RowSciSpread.Height = new GridLength(topRowHeight, GridUnitType.Star);
                            RowSciMain.Height = new GridLength(bottomRowHeight, GridUnitType.Star);
                        }
                        else
                        {
                            double topRowHeight = RowSciVolume.Height.Value - e.VerticalChange * delta * 2;
                            if (topRowHeight <= minHeight)
                            {
                                topRowHeight = minHeight;
                            }
                            if (topRowHeight >= 8)
                            {
                                topRowHeight = 8;
                            }
                            RowSciVolume.Height = new GridLength(topRowHeight, GridUnitType.Star);
                        }
                    }
                    else if (f.Name == chartSplitter2.Name)
                    {
                        if (_isShowSpotTrend)
                        {
                            double topRowHeight = RowSciSpread.Height.Value + e.VerticalChange * delta;
                            double bottomRowHeight = RowSciVolume.Height.Value - e.VerticalChange * delta;

                            if (topRowHeight <= minHeight)
                            {
                                topRowHeight = minHeight;
                                bottomRowHeight = (RowSciSpread.Height.Value + RowSciVolume.Height.Value) - minHeight;
                            }

                            if (bottomRowHeight <= minHeight)
                            {
                                bottomRowHeight = minHeight;
                                topRowHeight = (RowSciSpread.Height.Value + RowSciVolume.Height.Value) - minHeight;
                            }
                            RowSciSpread.Height = new GridLength(topRowHeight, GridUnitType.Star);
                            RowSciVolume.Height = new GridLength(bottomRowHeight, GridUnitType.Star);
                        }
                    }
                }
            }
        }

        private void WriteLog(string msg = "", I4Framework.Define.LogStatus logStatus = LogStatus.Info, [CallerMemberName] string caller = "")
        {
            Func.SystemLogger(logStatus, this, $"[{TC_HashCode}] {caller}() {msg}");
        }

        private QuoteAdvAPI GetQuoteAdvAPI()
        {
            QuoteAdvAPI QuoteAdvAPI = null;
            Thread task = new Thread(() =>
            {
                try
                {
                    Thread.Sleep(300);
                    if (File.Exists(GetTCoreExeFilepath()))
                    {
                        FileInfo fileInfoTCore = new FileInfo(GetTCoreExeFilepath());
                        if (File.Exists(fileInfoTCore.DirectoryName + @"\Components\ApiLoader64.dll"))
                        {
                            SetDllDirectory(fileInfoTCore.DirectoryName + @"\Components");
                            IDispatch apiLoader = LoadApi(fileInfoTCore.DirectoryName, "LormeLinAdvAPI.dll");
                            QuoteAdvAPI = (QuoteAdvAPI)apiLoader;
                            WriteLog($"[GetQuoteAdvAPI] use ApiLoader.dll", LogStatus.Info);
                        }
                    }
                }
                catch (Exception e)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, $"{e.Message}{Environment.NewLine}{e.StackTrace}");
                }
            });
            task.Start();
            task.Join();
            if (QuoteAdvAPI == null)
            {
                QuoteAdvAPI = new QuoteAdvAPI();
                WriteLog($"[GetQuoteAdvAPI] new api", LogStatus.Info);
            }
            return QuoteAdvAPI;
        }

        private string GetTCoreExeFilepath()
        {
            try
            {
                //讀取TCore的安裝路徑
                if (string.IsNullOrEmpty(tcore_exefile))
                {
                    string TCSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "");
                    var mod = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + TCSystemName, "TCore", "");
                    if (mod != null)
                    {
                        tcore_exefile = mod.ToString();
                        WriteLog($"[GetTCoreExeFilepath] HKEY_LOCAL_MACHINE\\Software\\JALRELOR\\" + TCSystemName, LogStatus.Info);
                    }
                    else
                    {
                        mod = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + TCSystemName, "TCore", "");
                        if (mod != null)
                        {
                            tcore_exefile = mod.ToString();
                            WriteLog($"[GetTCoreExeFilepath] HKEY_LOCAL_MACHINE\\Software\\WOW6432Node\\JALRELOR\\" + TCSystemName, LogStatus.Info);
                        }
                    }


                    if (!File.Exists(tcore_exefile))
                    {
                        tcore_exefile = tcore_exefile.Replace("TCore.exe", "TCore64.exe");
                    }
                    if (string.IsNullOrEmpty(tcore_exefile))
                    {
                        tcore_exefile = I4Framework.Prop.AppRootPath + @"TCoreRelease\TCore.exe";
                    }
                    if (!File.Exists(tcore_exefile))
                    {
                        tcore_exefile = I4Framework.Prop.AppRootPath + @"TCoreRelease\TCore64.exe";
                    }
                    if (!File.Exists(tcore_exefile))
                    {
                        tcore_exefile = "";
                    }
                    WriteLog($"[GetTCoreExeFilepath] tcore_exefile={tcore_exefile}", LogStatus.Info);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, $"{e.Message}{Environment.NewLine}{e.StackTrace}");
            }
            return tcore_exefile;
        }

        private void tbSymbolName_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                Task.Run(() =>
                {
                    try
                    {
                        ObservableCollection<object> collection = new ObservableCollection<object>();
                        OhlcDataSeries<DateTime, long> sData = (OhlcDataSeries<DateTime, long>)TrendData.Clone();
                        IDataSeries<DateTime, long> vData = VolumeData.Clone();

                        for (int i = 0; i < sData.Count; i++)
                        {
                            int j = vData.FindIndex(sData.XValues[i]);
                            string vol = "-";
                            if (j != -1)
                            {
                                vol = vData.YValues[j].ToString();
                            }
                            collection.Add(new
                            {
                                DateTime = sData.XValues[i],
                                Open = TCoreAPI.Util.ConvertToDisplay(m_symbol, sData.OpenValues[i]),
                                High = TCoreAPI.Util.ConvertToDisplay(m_symbol, sData.HighValues[i]),
                                Low = TCoreAPI.Util.ConvertToDisplay(m_symbol, sData.LowValues[i]),
                                Close = TCoreAPI.Util.ConvertToDisplay(m_symbol, sData.CloseValues[i]),
                                Volume = vol,
                            });
                        }
                        Dispatcher.Invoke(() =>
                        {
                            Window window = new Window();
                            Grid grid = new Grid();
                            DataGrid dataGrid = new DataGrid();
                            dataGrid.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                            dataGrid.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                            dataGrid.AutoGenerateColumns = true;
                            dataGrid.ItemsSource = collection;
                            dataGrid.EnableColumnVirtualization = true;
                            dataGrid.EnableRowVirtualization = true;
                            dataGrid.IsReadOnly = true;
                            dataGrid.CanUserAddRows = false;
                            dataGrid.CanUserDeleteRows = false;
                            dataGrid.CanUserResizeRows = false;
                            dataGrid.SelectionMode = DataGridSelectionMode.Single;
                            dataGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
                            dataGrid.Style = null;
                            grid.Children.Add(dataGrid);
                            grid.Children.Add(new TextBlock()
                            {
                                Text = $"Name: {m_symbolName}\nSymbol: {m_symbol}\nUderlying: {m_underlying}\n" +
                                       $"Open: {m_openTime}\nClose: {m_closeTime}\n" +
                                       $"{ string.Join(", ", m_skipTimeSpan.BusinessHours.Select(i => $"{i.Min.ToDateTime():HH:mm:ss}~{i.Max.ToDateTime():HH:mm:ss}"))}",
                                VerticalAlignment = VerticalAlignment.Top,
                                HorizontalAlignment = HorizontalAlignment.Right,
                                Foreground = Brushes.Black,
                                Background = Brushes.White,
                                FontSize = 14,
                                Padding = new Thickness(10, 0, 10, 0),
                                Margin = new Thickness(0, 0, 15, 0)
                            });
                            window.Width = 800;
                            window.Height = 800;
                            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            window.Content = grid;
                            window.Show();
                        });
                    }
                    catch (Exception)
                    {

                    }
                });
            }
        }

        public void Dispose()
        {
            if (m_timerChangeSymbol != null)
            {
                m_timerChangeSymbol.Dispose();
            }
            if (m_timerSubSymbol != null)
            {
                m_timerSubSymbol.Dispose();
            }
            if (m_timerUpdateAnnotation != null)
            {
                m_timerUpdateAnnotation.Dispose();
            }
        }
		
		#region Auto Genereated


        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/TWDayTrend;component/scidaytrendcontrol.xaml", System.UriKind.Relative);
        #line 1 "..\..\..\..\OrderWedge\SciDayTrendControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
        #line default
        #line hidden
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 1 "..\..\..\..\OrderWedge\SciDayTrendControl.xaml"
                ((TWDayTrend.SciDayTrendControl)(target)).Loaded += new System.Windows.RoutedEventHandler(this.UserControl_Loaded);
            
            #line default
            #line hidden
            
            #line 1 "..\..\..\..\OrderWedge\SciDayTrendControl.xaml"
                ((TWDayTrend.SciDayTrendControl)(target)).Unloaded += new System.Windows.RoutedEventHandler(this.UserControl_Unloaded);
            
            #line default
            #line hidden
                return;
            case 2:
                this.tbSymbolNameContainer = ((System.Windows.Controls.Grid)(target));
            
            #line 327 "..\..\..\..\OrderWedge\SciDayTrendControl.xaml"
                this.tbSymbolNameContainer.SizeChanged += new System.Windows.SizeChangedEventHandler(this.tbSymbolNameContainer_SizeChanged);
            
            #line default
            #line hidden
                return;
            case 3:
                this.tbSymbolName = ((System.Windows.Controls.TextBlock)(target));
            
            #line 330 "..\..\..\..\OrderWedge\SciDayTrendControl.xaml"
                this.tbSymbolName.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.tbSymbolName_PreviewMouseLeftButtonUp);
            
            #line default
            #line hidden
                return;
            case 4:
                this.ComboBoxTrendTime = ((System.Windows.Controls.ComboBox)(target));
            
            #line 348 "..\..\..\..\OrderWedge\SciDayTrendControl.xaml"
                this.ComboBoxTrendTime.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBoxTrendTime_SelectionChanged);
            
            #line default
            #line hidden
                return;
            case 5:
                this.stk1 = ((System.Windows.Controls.StackPanel)(target));
                return;
            case 6:
                this.colorBorder = ((System.Windows.Controls.Border)(target));
                return;
            case 7:
                this.btn_Lock = ((System.Windows.Controls.Primitives.ToggleButton)(target));
            
            #line 397 "..\..\..\..\OrderWedge\SciDayTrendControl.xaml"
                this.btn_Lock.Click += new System.Windows.RoutedEventHandler(this.btn_Lock_Click);
            
            #line default
            #line hidden
                return;
            case 8:
                this.ComboBoxPriceScale = ((System.Windows.Controls.ComboBox)(target));
            
            #line 400 "..\..\..\..\OrderWedge\SciDayTrendControl.xaml"
                this.ComboBoxPriceScale.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBox_SelectionChanged);
            
            #line default
            #line hidden
                return;
            case 9:
                this.Button1 = ((System.Windows.Controls.Button)(target));
                return;
            case 10:
                this.CheckBoxSpotTrend = ((System.Windows.Controls.CheckBox)(target));
                return;
            case 11:
                this.HeaderBorder = ((System.Windows.Controls.Grid)(target));
                return;
            case 12:
                this.tbDateTimeTitle = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 13:
                this.tbPriceTitle = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 14:
                this.tbUpDnTitle = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 15:
                this.tbRecentMaxTitle = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 16:
                this.tbRecentMinTitle = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 17:
                this.tbSingleTitle = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 18:
                this.tbVolumeTitle = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 19:
                this.ContentBorder = ((System.Windows.Controls.Grid)(target));
                return;
            case 20:
                this.tbDateTime = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 21:
                this.tbPrice = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 22:
                this.tbUpDn = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 23:
                this.tbRecentMax = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 24:
                this.tbRecentMin = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 25:
                this.tbSingle = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 26:
                this.tbVolume = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 27:
                ((System.Windows.Controls.Grid)(target)).MouseEnter += new System.Windows.Input.MouseEventHandler(this.Grid_MouseEnter);
            
            #line default
            #line hidden
            
            #line 520 "..\..\..\..\OrderWedge\SciDayTrendControl.xaml"
                ((System.Windows.Controls.Grid)(target)).MouseLeave += new System.Windows.Input.MouseEventHandler(this.Grid_MouseLeave);
            
            #line default
            #line hidden
            
            #line 520 "..\..\..\..\OrderWedge\SciDayTrendControl.xaml"
                ((System.Windows.Controls.Grid)(target)).MouseMove += new System.Windows.Input.MouseEventHandler(this.Grid_MouseMove);
            
            #line default
            #line hidden
                return;
            case 28:
                this.RowSciMain = ((System.Windows.Controls.RowDefinition)(target));
                return;
            case 29:
                this.RowSciSpread = ((System.Windows.Controls.RowDefinition)(target));
                return;
            case 30:
                this.RowSciVolume = ((System.Windows.Controls.RowDefinition)(target));
                return;
            case 31:
                this.sciChartSurface = ((SciChart.Charting.Visuals.SciChartSurface)(target));
                
                #line 571 "..\..\..\..\OrderWedge\SciDayTrendControl.xaml"
                ((SciChart.Charting.Visuals.SciChartSurface)(this.sciChartSurface)).MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.sciChartSurface_MouseDoubleClick);
                
                #line default
                #line hidden
                return;
            case 32:
                this.LineSeriesDayTrend = ((SciChart.Charting.Visuals.RenderableSeries.FastLineRenderableSeries)(target));
                return;
            case 33:
                this.LineSeriesSpot = ((SciChart.Charting.Visuals.RenderableSeries.FastLineRenderableSeries)(target));
                return;
            case 34:
                this.columnSeriesDayTrend = ((SciChart.Charting.Visuals.RenderableSeries.FastColumnRenderableSeries)(target));
                return;
            case 35:
                this.TrendTimeAxis = ((SciChart.Charting.Visuals.Axes.DiscontinuousAxis.DiscontinuousDateTimeAxis)(target));
                return;
            case 36:
                this.MainTrendAxis = ((SciChart.Charting.Visuals.Axes.NumericAxis)(target));
                return;
            case 37:
                this.ReferencePriceAnnotation = ((SciChart.Charting.Visuals.Annotations.HorizontalLineAnnotation)(target));
                return;
            case 38:
                this.HighPriceAnnotation = ((SciChart.Charting.Visuals.Annotations.TextAnnotation)(target));
                return;
            case 39:
                this.LowPriceAnnotation = ((SciChart.Charting.Visuals.Annotations.TextAnnotation)(target));
                return;
            case 40:
                this.TrendGroup = ((SciChart.Charting.ChartModifiers.ModifierGroup)(target));
                return;
            case 41:
                this.DayTrendCursor = ((SciChart.Charting.ChartModifiers.CursorModifier)(target));
                return;
            case 42:
                this.sciChartSurfaceSpread = ((SciChart.Charting.Visuals.SciChartSurface)(target));
                
                #line 609 "..\..\..\..\OrderWedge\SciDayTrendControl.xaml"
                ((SciChart.Charting.Visuals.SciChartSurface)(this.sciChartSurfaceSpread)).MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.sciChartSurface_MouseDoubleClick);
                
                #line default
                #line hidden
                return;
            case 43:
                this.columnSeriesDayTrendSpread = ((SciChart.Charting.Visuals.RenderableSeries.FastColumnRenderableSeries)(target));
                return;
            case 44:
                this.SpotTimeAxis = ((SciChart.Charting.Visuals.Axes.DiscontinuousAxis.DiscontinuousDateTimeAxis)(target));
                return;
            case 45:
                this.SpotAxis = ((SciChart.Charting.Visuals.Axes.NumericAxis)(target));
                return;
            case 46:
                this.spotCursor = ((SciChart.Charting.ChartModifiers.CursorModifier)(target));
                return;
            case 47:
                this.sciChartSurfaceVolume = ((SciChart.Charting.Visuals.SciChartSurface)(target));
                
                #line 645 "..\..\..\..\OrderWedge\SciDayTrendControl.xaml"
                ((SciChart.Charting.Visuals.SciChartSurface)(this.sciChartSurfaceVolume)).MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.sciChartSurface_MouseDoubleClick);
                
                #line default
                #line hidden
                return;
            case 48:
                this.columnSeriesDayTrendVolume = ((SciChart.Charting.Visuals.RenderableSeries.FastColumnRenderableSeries)(target));
                return;
            case 49:
                this.VolumeTimeAxis = ((SciChart.Charting.Visuals.Axes.DiscontinuousAxis.DiscontinuousDateTimeAxis)(target));
                return;
            case 50:
                this.VolumeAxis = ((SciChart.Charting.Visuals.Axes.NumericAxis)(target));
                return;
            case 51:
                this.MaxVolAnnotation = ((SciChart.Charting.Visuals.Annotations.TextAnnotation)(target));
                return;
            case 52:
                this.VolumeGroup = ((SciChart.Charting.ChartModifiers.ModifierGroup)(target));
                return;
            case 53:
                this.volumnCursor = ((SciChart.Charting.ChartModifiers.CursorModifier)(target));
                return;
            case 54:
                this.chartSplitter1 = ((System.Windows.Controls.Primitives.Thumb)(target));
            
            #line 682 "..\..\..\..\OrderWedge\SciDayTrendControl.xaml"
                this.chartSplitter1.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(this.chartSplitter_DragDelta);
            
            #line default
            #line hidden
            
            #line 682 "..\..\..\..\OrderWedge\SciDayTrendControl.xaml"
                this.chartSplitter1.DragStarted += new System.Windows.Controls.Primitives.DragStartedEventHandler(this.chartSplitter_DragStarted);
            
            #line default
            #line hidden
                return;
            case 55:
                this.chartSplitter2 = ((System.Windows.Controls.Primitives.Thumb)(target));
            
            #line 685 "..\..\..\..\OrderWedge\SciDayTrendControl.xaml"
                this.chartSplitter2.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(this.chartSplitter_DragDelta);
            
            #line default
            #line hidden
            
            #line 685 "..\..\..\..\OrderWedge\SciDayTrendControl.xaml"
                this.chartSplitter2.DragStarted += new System.Windows.Controls.Primitives.DragStartedEventHandler(this.chartSplitter_DragStarted);
            
            #line default
            #line hidden
                return;
            case 56:
                this.GridSlider = ((System.Windows.Controls.Grid)(target));
                return;
            case 57:
                this.slider = ((RangeSlider)(target));
                return;
            case 58:
                this.coverBorder = ((System.Windows.Controls.Border)(target));
                return;
            case 59:
                this.SeriesInfoGrid = ((System.Windows.Controls.Grid)(target));
                return;
            case 60:
                this.txtUpDown = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 61:
                this.spotInfoPanel = ((System.Windows.Controls.StackPanel)(target));
                return;
            }
            this._contentLoaded = true;
        }
        #endregion
    }
}
