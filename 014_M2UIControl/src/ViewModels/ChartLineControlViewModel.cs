/*
 * Wraps one chart series for a legend-style row. It keeps name, color, thickness, visibility and
 * last value in a ChartLineControl model and mirrors style and visibility onto a SciChart
 * renderable series and an axis marker annotation. One of the two Initial overloads must run
 * before SetLineStyle or SetLineVisible, because both write to the series and annotation fields
 * that those overloads assign. User actions arrive through the command properties. Color and
 * visibility are applied here, while delete, edit, setting and axis moves are handed to the owner
 * through events keyed by Name.
 */
using M2UIControl.Enums;
using M2UIControl.Models;
using M2UIControl.Utilities;
using M2UIControl.Views;
using Puzzle.Predefine.Command;
using SciChart.Charting;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace M2UIControl.ViewModels
{
    /// <summary>
    /// ChartLineControl 的 ViewModel
    /// </summary>
    public class ChartLineControlViewModel : ViewModelBase
    {
        #region Event
        /// <summary>
        /// Line 的顯示與否改變時要通知ChartPlot做SeriesVisibilityChanged的處理
        /// </summary>
        public event Action<string, bool> VisibleChanged;

        /// <summary>
        /// 要求移除Series
        /// </summary>
        public event Action<string> RequestDeleteLine;

        /// <summary>
        /// 要求編輯用的文字
        /// </summary>
        public event Action<string> RequestEditLine;

        /// <summary>
        /// 要求編輯顏色時要呼叫ColorPicker時執行的Event
        /// </summary>
        public event Action<string> RequestLineSetting;

        /// <summary>
        /// 要求移動至不同的yAxis時執行的Event
        /// </summary>
        public event Action<string, string> MoveYAxis;
        #endregion Event

        #region Field
        /// <summary>
        /// SciChart的Series
        /// </summary>
        private IRenderableSeriesViewModel m_objRenderableSeries;

        /// <summary>
        /// 用來顯示最後一個數值的標記
        /// </summary>
        private AxisMarkerAnnotationViewModel m_objAnnotation;

        /// <summary>
        /// Model物件
        /// </summary>
        private readonly ChartLineControl m_objModel = new ChartLineControl();

        /// <summary>
        /// 管理紀錄LOG的物件
        /// </summary>
        private readonly LogManager m_objLog = new LogManager("ChartLineControlViewModel");
        #endregion Field

        #region InterfaceCode
        /// <summary>
        /// SolidColorBrush 的顏色，用來綁定線條屬性
        /// </summary>
        public SolidColorBrush LineColor
        {
            get => m_objModel.LineColor;
            set
            {
                // SolidColorBrush equality here is by reference, so the new brush SetLineStyle
                // creates on every call always counts as a change, even for the same color.
                if (m_objModel.LineColor == value) return;
                m_objModel.LineColor = value;
                RaisePropertyChanged(nameof(LineColor));
            }
        }

        /// <summary>
        /// 顏色類型，是選擇預設顏色或是另外自行建立的顏色
        /// </summary>
        public SeriesStyleType StyleType { get; set; }

        /// <summary>
        /// 目前的Name
        /// </summary>
        public string Name
        {
            get => m_objModel.Name;
            set
            {
                if (m_objModel.Name == value) return;
                m_objModel.Name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// 線條最後顯示的數值
        /// </summary>
        public string Value
        {
            get => m_objModel.Value;
            set
            {
                if (m_objModel.Value == value) return;
                m_objModel.Value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// 線條粗度
        /// </summary>
        public int LineThickness
        {
            get => m_objModel.LineThickness;
            set
            {
                if (m_objModel.LineThickness == value) return;
                m_objModel.LineThickness = value;
                RaisePropertyChanged(nameof(LineThickness));
            }
        }

        /// <summary>
        /// 線條顯示與否
        /// </summary>
        public bool IsLineVisible
        {
            get => m_objModel.IsLineVisible;
            // Setting this only updates the model and notifies; pushing the state to the series
            // and annotation happens in SetLineVisible or the visibility command.
            set
            {
                if (m_objModel.IsLineVisible == value) return;
                m_objModel.IsLineVisible = value;
                RaisePropertyChanged(nameof(IsLineVisible));
            }
        }

        /// <summary>
        /// 是否可以移動到左邊Y軸
        /// </summary>
        public bool CanMoveLeftYAxis
        {
            // Not set independently: Initial and OnMoveYAxis derive both movability flags from the
            // series' YAxisId.
            get => m_objModel.CanMoveLeftYAxis;
            set
            {
                if (m_objModel.CanMoveLeftYAxis == value) return;
                m_objModel.CanMoveLeftYAxis = value;
                RaisePropertyChanged(nameof(CanMoveLeftYAxis));
            }
        }

        /// <summary>
        /// 是否可以移動到右邊YAxis
        /// </summary>
        public bool CanMoveRightYAxis
        {
            get => m_objModel.CanMoveRightYAxis;
            set
            {
                if (m_objModel.CanMoveRightYAxis == value) return;
                m_objModel.CanMoveRightYAxis = value;
                RaisePropertyChanged(nameof(CanMoveRightYAxis));
            }
        }

        /// <summary>
        /// 改變線條顏色的Command
        /// </summary>
        public ICommand ColorChangedCommand
        {
            get => m_objColorChangedCommand;
        }

        /// <summary>
        /// 改變線條顯示與否的command
        /// </summary>
        public ICommand LineVisibleChangedCommand
        {
            get => m_objLineVisibleChangedCommand;
        }

        /// <summary>
        /// 要求移除線條的Command
        /// </summary>
        public ICommand RequestDeleteLineCommand
        {
            get => m_objRequestDeleteLineCommand;
        }

        /// <summary>
        /// 要求編輯線條文字的Command
        /// </summary>
        public ICommand RequestEditLineCommand
        {
            get => m_objRequestEditLineCommand;
        }

        /// <summary>
        /// 要求編輯線條顏色與粗細的Command
        /// </summary>
        public ICommand RequestLineSettingCommand
        {
            get => m_objRequestLineSettingCommand;
        }

        /// <summary>
        /// 要求線條移動yAxis時的Command
        /// </summary>
        public ICommand MoveYAxisCommand
        {
            get => m_objMoveYAxisCommand;
        }
        #endregion InterfaceCode

        #region CommnadReference
        /// <summary>
        /// 改變線條顏色的Command
        /// </summary>
        private readonly RelayCommand m_objColorChangedCommand;

        /// <summary>
        /// 改變線條顯示與否的command
        /// </summary>
        private readonly RelayCommand m_objLineVisibleChangedCommand;

        /// <summary>
        /// 要求移除線條的Command
        /// </summary>
        private readonly RelayCommand m_objRequestDeleteLineCommand;

        /// <summary>
        /// 要求編輯線條文字的Command
        /// </summary>
        private readonly RelayCommand m_objRequestEditLineCommand;

        /// <summary>
        /// 要求編輯線條顏色與粗細的Command
        /// </summary>
        private readonly RelayCommand m_objRequestLineSettingCommand;

        /// <summary>
        /// 要求線條移動yAxis時的Command
        /// </summary>
        private readonly RelayCommand<string> m_objMoveYAxisCommand;
        #endregion CommnadReference

        /// <summary>
        /// 預設的建構子，是給View使用的
        /// </summary>
        public ChartLineControlViewModel()
        {
            // Commands are created once and exposed read-only; the series and annotation fields
            // stay null until Initial is called.
            m_objColorChangedCommand = new RelayCommand(OnColorChanged);
            m_objLineVisibleChangedCommand = new RelayCommand(OnLineVisibleChanged);
            m_objRequestDeleteLineCommand = new RelayCommand(OnRequestDeleteLine);
            m_objRequestEditLineCommand = new RelayCommand(OnRequestEditLine);
            m_objRequestLineSettingCommand = new RelayCommand(OnRequestLineSetting);
            m_objMoveYAxisCommand = new RelayCommand<string>(OnMoveYAxis);
        }

        /// <summary>
        /// 初始化，提供名稱，預設顏色與IRenderableSeries讓State對它做一個物件綁定
        /// </summary>
        /// <param name="strName">名稱，一定要唯一</param>
        /// <param name="daColor">預設顏色</param>
        /// <param name="bIsLineVisible">線條顯示與否的狀態</param>
        /// <param name="objLineRenderable">繪圖線條</param>
        /// <param name="objAnnotation">顯示最後一個值的標記</param>
        public void Initial(string strName, Color daColor, bool bIsLineVisible, IRenderableSeriesViewModel objLineRenderable, AxisMarkerAnnotationViewModel objAnnotation)
        {
            try
            {
                // The annotation and series must be assigned before SetLineStyle and
                // SetLineVisible, which write to both; if either is null those calls throw inside
                // their own try and only log.
                m_objAnnotation = objAnnotation;
                Name = strName;
                m_objRenderableSeries = objLineRenderable;
                SetLineStyle(daColor, 1);
                // Sets the displayed last value to the text form of NaN as a placeholder until a
                // real value is assigned.
                Value = string.Format("{0}", double.NaN);
                SetLineVisible(bIsLineVisible);
                // Example: a series on "PrimaryAxis" gets CanMoveRightYAxis false and
                // CanMoveLeftYAxis true, one on "SecondaryAxis" the reverse, and any other id
                // enables both.
                CanMoveRightYAxis = objLineRenderable.YAxisId != "PrimaryAxis";
                CanMoveLeftYAxis = objLineRenderable.YAxisId != "SecondaryAxis";
            }
            catch (Exception ex)
            {
                // An exception stops the remaining steps and is only logged, so the view model can
                // be left partly initialised.
                m_objLog.WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="strName">名稱</param>
        /// <param name="objLineRenderable">柱狀圖</param>
        /// <param name="paletteProvider">柱狀圖顏色</param>
        public void Initial(string strName, IRenderableSeriesViewModel objLineRenderable, IPaletteProvider paletteProvider)
        {
            try
            {
                Name = strName;

                // A column series gets a hidden annotation of its own so that SetLineStyle and
                // SetLineVisible, which write to m_objAnnotation, have a target.
                var objAnnotation = new AxisMarkerAnnotationViewModel();
                objAnnotation.IsHidden = true;
                m_objAnnotation = objAnnotation;

                // The cast below requires a ColumnRenderableSeriesViewModel; any other series type
                // throws InvalidCastException, which skips the Value, style and visibility setup
                // and is only logged.
                m_objRenderableSeries = objLineRenderable;
                ((ColumnRenderableSeriesViewModel)m_objRenderableSeries).PaletteProvider = paletteProvider;
                Value = string.Format("{0}", double.NaN);
                // Fixed default color Aqua and thickness 1; this overload does not set StyleType.
                SetLineStyle(System.Windows.Media.Colors.Aqua, 1);
                SetLineVisible(true);
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 設定線條顏色與粗細
        /// </summary>
        /// <param name="objColor">線條顏色</param>
        /// <param name="iThickness">線條粗細</param>
        public void SetLineStyle(Color objColor, int iThickness)
        {
            try
            {
                // LineColor and LineThickness are updated first, so a null series at the next step
                // leaves the model changed but the chart untouched, with the exception logged.
                LineColor = new SolidColorBrush(objColor);
                LineThickness = iThickness;
                m_objRenderableSeries.Stroke = objColor;

                // Columns also share the same brush as their fill and get a fixed data point width
                // of 0.8.
                if (m_objRenderableSeries is ColumnRenderableSeriesViewModel columns)
                {
                    columns.Fill = LineColor;
                    columns.DataPointWidth = 0.8;
                }

                m_objRenderableSeries.StrokeThickness = iThickness;
                m_objAnnotation.Background = LineColor;
                // The annotation uses the line brush as background, with a text color derived from
                // the line color by GlobalFunction.CalculateForegroundColor.
                m_objAnnotation.Foreground = new SolidColorBrush(GlobalFunction.CalculateForegroundColor(objColor));
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 按下了改變顏色的處理Command
        /// </summary>
        private void OnColorChanged()
        {
            try
            {
                // The dialog is seeded with the current color and thickness; ShowDialog returns
                // bool?, so a false or null result changes nothing.
                var dialog = new SmallColorDialog(LineColor.Color, LineThickness);
                if (dialog.ShowDialog() == true)
                {
                    // Only a color change marks the style Custom; for example, keeping the color
                    // and changing thickness from 1 to 3 applies the thickness but leaves
                    // StyleType as it was.
                    if (dialog.SelectedColor != LineColor.Color) StyleType = SeriesStyleType.Custom;

                    SetLineStyle(dialog.SelectedColor, dialog.SelectedThickness);
                }
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 按下了直線顯示與否的處理Command
        /// </summary>
        private void OnLineVisibleChanged()
        {
            try
            {
                // Reads IsLineVisible instead of toggling it, so the bound property must already
                // hold the new state when the command runs.
                m_objRenderableSeries.IsVisible = IsLineVisible;
                m_objAnnotation.IsHidden = !IsLineVisible;
                // Unlike SetLineVisible, this path notifies the owner through VisibleChanged.
                VisibleChanged?.Invoke(Name, IsLineVisible);
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 設定線條是否顯示
        /// </summary>
        /// <param name="bIsVisible"></param>
        public void SetLineVisible(bool bIsVisible)
        {
            try
            {
                // Used for changes made in code; it raises no VisibleChanged event.
                IsLineVisible = bIsVisible;
                m_objRenderableSeries.IsVisible = bIsVisible;
                m_objAnnotation.IsHidden = !bIsVisible;
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 要求移除線條
        /// </summary>
        private void OnRequestDeleteLine()
        {
            // Delete, edit and setting requests only raise events carrying Name; the owner does
            // the actual work.
            RequestDeleteLine?.Invoke(Name);
        }

        /// <summary>
        /// 要求編輯線條顯示文字
        /// </summary>
        private void OnRequestEditLine()
        {
            RequestEditLine?.Invoke(Name);
        }

        /// <summary>
        /// 要求編輯線條顏色與粗細
        /// </summary>
        private void OnRequestLineSetting()
        {
            RequestLineSetting?.Invoke(Name);
        }

        /// <summary>
        /// 在兩個YAxis間移動線條
        /// </summary>
        /// <param name="axisId">要移動到的yAxis id</param>
        private void OnMoveYAxis(string axisId)
        {
            // The event fires first so the owner can move the series, and the flags are then
            // recomputed from the series' YAxisId; there is no try/catch here, so exceptions reach
            // the caller.
            MoveYAxis?.Invoke(Name, axisId);
            CanMoveRightYAxis = m_objRenderableSeries.YAxisId != "PrimaryAxis";
            CanMoveLeftYAxis = m_objRenderableSeries.YAxisId != "SecondaryAxis";
        }
    }
}
