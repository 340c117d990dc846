using CommonServiceLocator;
using M2UIControl.Controller;
using M2UIControl.Converters;
using M2UIControl.Enums;
using M2UIControl.Models;
using M2UIControl.Providers;
using M2UIControl.Utilities;
using M2UIControl.ViewModels;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals.TradeChart;
using SciChart.Data.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace M2UIControl.Views
{
    /// <summary>
    /// TimelineChartView.xaml 的互動邏輯
    /// </summary>
    public partial class TimelineChartView : UserControl, INotifyPropertyChanged
    {
        #region Field
        /// <summary>
        /// Log manager.
        /// </summary>
        private readonly LogManager m_objLog = new LogManager("TimelineChartView");

        /// <summary>
        /// Global setting service.
        /// </summary>
        private readonly IGobalSetting m_objIGobalSetting = ServiceLocator.Current.GetInstance<IGobalSetting>();

        /// <summary>
        /// Timeline chart model.
        /// </summary>
        private readonly TimelineChart m_objModel = new TimelineChart();

        /// <summary>
        /// Target setting.
        /// </summary>
        private readonly TechnicalCharSetting m_objSetting;

        /// <summary>
        /// Lock object.
        /// </summary>
        private readonly object m_objLock_TechnicalCharts = new object();

        /// <summary>
        /// Min visible range.
        /// </summary>
        private readonly int m_iMinVisibleRange = 30;

        /// <summary>
        /// Fix time amount click command.
        /// </summary>
        private readonly DelegateCommand<int> m_objFixedDaysClickCommand;

        /// <summary>
        /// Time amount click command.
        /// </summary>
        private readonly DelegateCommand<int> m_objTimeAmountClickCommand;

        /// <summary>
        /// Request add new line command.
        /// </summary>
        private readonly DelegateCommand<string> m_objRequestAddNewLineCommand;

        /// <summary>
        /// Request delete chart command.
        /// </summary>
        private readonly DelegateCommand<string> m_objRequestDeleteChartCommand;

        /// <summary>
        /// Refrest chart data command.
        /// </summary>
        private readonly RelayCommand m_objRefreshChartDataCommand;

        /// <summary>
        /// Chart mouse move command.
        /// </summary>
        private readonly RelayCommand m_objChartMouseMoveCommand;

        /// <summary>
        /// Chart mouse leave command.
        /// </summary>
        private readonly RelayCommand m_objChartMouseLeaveCommand;

        /// <summary>
        /// Chart mouse down command.
        /// </summary>
        private readonly RelayCommand m_objChartMouseDownCommand;

        /// <summary>
        /// Chart mouse up command.
        /// </summary>
        private readonly RelayCommand m_objChartMouseUpCommand;

        /// <summary>
        ///  Go to last point command.
        /// </summary>
        private readonly RelayCommand m_objGoToLastPointCommand;

        /// <summary>
        /// Open chart setting command.
        /// </summary>
        private readonly RelayCommand m_objOpenChartSettingCommand;

        /// <summary>
        /// Open time picker window command.
        /// </summary>
        private readonly RelayCommand m_objOpenTimePickerWindowCommand;

        /// <summary>
        /// Visible range bak.
        /// </summary>
        private IRange visibleRangeBak;

        /// <summary>
        /// Chart mode backup.
        /// </summary>
        private ChartMode m_chartModeBak;

        /// <summary>
        /// Target symbol.
        /// </summary>
        private string m_strSymbol;

        /// <summary>
        /// Is Mouse scrolling.
        /// </summary>
        private bool m_bIsMouseScrolling;

        /// <summary>
        /// Is Mouse down.
        /// </summary>
        private bool m_bIsMouseDown;

        /// <summary>
        /// Is new day point data.
        /// </summary>
        private bool m_bNewDayPointData;

        /// <summary>
        /// Map about technical chart.
        /// </summary>
        private ConcurrentDictionary<string, TechnicalChartViewModel> m_mapTechnicalCharts = new ConcurrentDictionary<string, TechnicalChartViewModel>();

        /// <summary>
        /// Technical chart names in display order, top to bottom.
        /// </summary>
        private List<string> m_arrChartOrder = new List<string>();

        /// <summary>
        /// Last chart height.
        /// </summary>
        private double m_dLastChartHeight;
        #endregion Field

        #region Event
        /// <summary>
        /// Event of setting click.
        /// </summary>
        public event Action SettingClick;

        /// <summary>
        /// Event of refresh click.
        /// </summary>
        public event Action RefreshClick;

        /// <summary>
        /// Event of chart initialized.
        /// </summary>
        public event Action ChartInitialized;

        /// <summary>
        /// Event of loading bar changed.
        /// </summary>
        public event Action LoadingBarChanged;

        /// <summary>
        /// Event of request add new line.
        /// </summary>
        public event Action<string> RequestAddNewLine;

        /// <summary>
        /// Event of request delete chart.
        /// </summary>
        public event Action<string> RequestDeleteChart;

        /// <summary>
        /// Event of request delete line.
        /// </summary>
        public event Action<string, string> RequestDeleteLine;

        /// <summary>
        /// Event of request edit line.
        /// </summary>
        public event Action<string, string> RequestEditLine;

        /// <summary>
        /// Event of request line setting.
        /// </summary>
        public event Action<string, string> RequestLineSetting;

        /// <summary>
        /// Event of require more data.
        /// </summary>
        public event Action<string, string, IntervalType> NeedMoreData;
        #endregion Event

        #region Property
        /// <summary>
        /// Get the first chart of TechnicalCharts.
        /// </summary>
        private TechnicalChartViewModel m_objFirstChart { get { return m_objModel.TechnicalCharts.Count > 0 ? m_objModel.TechnicalCharts[0] : null; } }

        /// <summary>
        /// Get property value about setting service.
        /// </summary>
        public bool UseDirectX { get { return m_objIGobalSetting.UseDirectX == 1; } }

        /// <summary>
        /// Gets or sets property about Interval.
        /// </summary>
        public int Interval
        {
            get { return m_objModel.Interval; }
            set
            {
                // Don't update value when it isn't needed.
                if (m_objModel.Interval == value)
                {
                    return;
                }

                // Set Interval property.
                m_objModel.Interval = value;

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets property about CurrentTimeAmount.
        /// </summary>
        public int CurrentTimeAmount
        {
            get { return m_objModel.CurrentTimeAmount; }
            set
            {
                // Don't update value when it isn't needed.
                if (m_objModel.CurrentTimeAmount == value)
                {
                    return;
                }

                // Set CurrentTimeAmount property.
                m_objModel.CurrentTimeAmount = value;

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets property about FixedDays.
        /// </summary>
        public int FixedDays
        {
            get { return m_objModel.FixedDays; }
            set
            {
                // Don't update value when it isn't needed.
                if (m_objModel.FixedDays == value)
                {
                    return;
                }

                // Set FixedDays property.
                m_objModel.FixedDays = value;

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Dependency Property of ChartVerticalLineVisible.
        /// </summary>
        public static readonly DependencyProperty ChartVerticalLineVisibleProperty = DependencyProperty.Register(
            "ChartVerticalLineVisible",
            typeof(bool),
            typeof(TimelineChartView),
            new FrameworkPropertyMetadata(
            true,
            (obj, objArgs) =>
            {
                (obj as TimelineChartView).ChartVerticalLineVisible = (bool)objArgs.NewValue;
            }));

        /// <summary>
        /// Gets or sets property about ChartVerticalLineVisible.
        /// </summary>
        public bool ChartVerticalLineVisible
        {
            get { return (bool)GetValue(ChartVerticalLineVisibleProperty); }
            // The dependency-property callback calls this setter with the value already stored.
            // SetValue with an equal value does not raise the callback again, so there is no loop,
            // and bindings on the grid still get PropertyChanged.
            set
            {
                // Set ChartVerticalLineVisible property.
                SetValue(ChartVerticalLineVisibleProperty, value);

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Dependency Property of ChartHorizontalLineVisible.
        /// </summary>
        public static readonly DependencyProperty ChartHorizontalLineVisibleProperty = DependencyProperty.Register(
            "ChartHorizontalLineVisible",
            typeof(bool),
            typeof(TimelineChartView),
            new FrameworkPropertyMetadata(
            true,
            (obj, objArgs) =>
            {
                (obj as TimelineChartView).ChartHorizontalLineVisible = (bool)objArgs.NewValue;
            }));

        /// <summary>
        /// Gets or sets property about ChartHorizontalLineVisible.
        /// </summary>
        public bool ChartHorizontalLineVisible
        {
            get { return (bool)GetValue(ChartHorizontalLineVisibleProperty); }
            set
            {
                // Set ChartHorizontalLineVisible property.
                SetValue(ChartHorizontalLineVisibleProperty, value);

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Dependency Property of ChartCrossLineVisible.
        /// </summary>
        public static readonly DependencyProperty ChartCrossLineVisibleProperty = DependencyProperty.Register(
            "ChartCrossLineVisible",
            typeof(bool),
            typeof(TimelineChartView),
            new FrameworkPropertyMetadata(
            true,
            (obj, objArgs) =>
            {
                (obj as TimelineChartView).ChartCrossLineVisible = (bool)objArgs.NewValue;
            }));

        /// <summary>
        /// Gets or sets property about ChartCrossLineVisible.
        /// </summary>
        public bool ChartCrossLineVisible
        {
            get { return (bool)GetValue(ChartCrossLineVisibleProperty); }
            set
            {
                // Set ChartCrossLineVisible property.
                SetValue(ChartCrossLineVisibleProperty, value);

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Dependency Property of IsShowSecInterval.
        /// </summary>
        public static readonly DependencyProperty IsShowSecIntervalProperty = DependencyProperty.Register(
            "IsShowSecInterval",
            typeof(bool),
            typeof(TimelineChartView),
            new FrameworkPropertyMetadata(
            true,
            (obj, objArgs) =>
            {
                (obj as TimelineChartView).IsShowSecInterval = (bool)objArgs.NewValue;
            }));

        /// <summary>
        /// Gets or sets property about IsShowSecInterval property.
        /// </summary>
        public bool IsShowSecInterval
        {
            get { return (bool)GetValue(IsShowSecIntervalProperty); }
            set
            {
                // Set IsShowSecInterval property.
                SetValue(IsShowSecIntervalProperty, value);

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets property about IsShowGoToLastPoint property.
        /// </summary>
        public bool IsShowGoToLastPoint
        {
            get { return m_objModel.IsShowGoToLastPoint; }
            set
            {
                // Don't update value when it isn't needed.
                if (m_objModel.IsShowGoToLastPoint == value)
                {
                    return;
                }

                // Set IsShowGoToLastPoint property.
                m_objModel.IsShowGoToLastPoint = value;

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Dependency Property of IsShowAddNewLineButton.
        /// </summary>
        public static readonly DependencyProperty IsShowAddNewLineButtonProperty = DependencyProperty.Register("IsShowAddNewLineButton",
            typeof(bool),
            typeof(TimelineChartView),
            new FrameworkPropertyMetadata(true, (obj, objArgs) =>
            {
                (obj as TimelineChartView).IsShowAddNewLineButton = (bool)objArgs.NewValue;
            }));

        /// <summary>
        /// Gets or sets property about IsShowAddNewLineButton property.
        /// </summary>
        public bool IsShowAddNewLineButton
        {
            get { return (bool)GetValue(IsShowAddNewLineButtonProperty); }
            set
            {
                // Set IsShowAddNewLineButton property.
                SetValue(IsShowAddNewLineButtonProperty, value);

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Dependency Property of IsShowDeleteChartButton.
        /// </summary>
        public static readonly DependencyProperty IsShowDeleteChartButtonProperty = DependencyProperty.Register("IsShowDeleteChartButton",
            typeof(bool),
            typeof(TimelineChartView),
            new FrameworkPropertyMetadata(true, (obj, objArgs) =>
            {
                (obj as TimelineChartView).IsShowDeleteChartButton = (bool)objArgs.NewValue;
            }));

        /// <summary>
        /// Gets or sets property about IsShowDeleteChartButton property.
        /// </summary>
        public bool IsShowDeleteChartButton
        {
            get { return (bool)GetValue(IsShowDeleteChartButtonProperty); }
            set
            {
                // Set IsShowDeleteChartButton property.
                SetValue(IsShowDeleteChartButtonProperty, value);

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Dependency Property of IsShowDeleteLineButton.
        /// </summary>
        public static readonly DependencyProperty IsShowDeleteLineButtonProperty = DependencyProperty.Register("IsShowDeleteLineButton",
            typeof(bool),
            typeof(TimelineChartView),
            new FrameworkPropertyMetadata(true, (obj, objArgs) =>
            {
                (obj as TimelineChartView).IsShowDeleteLineButton = (bool)objArgs.NewValue;
            }));

        /// <summary>
        /// Gets or sets property about IsShowDeleteLineButton property.
        /// </summary>
        public bool IsShowDeleteLineButton
        {
            get { return (bool)GetValue(IsShowDeleteLineButtonProperty); }
            // The line function panel shows while any of the delete, edit or setting buttons is
            // shown.
            set
            {
                // Set IsShowDeleteLineButton property.
                SetValue(IsShowDeleteLineButtonProperty, value);

                // Change LineFunctionPanel visible.
                ChangeLineFunctionPanelVisible();

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Dependency Property of IsShowEditLineButton.
        /// </summary>
        public static readonly DependencyProperty IsShowEditLineButtonProperty = DependencyProperty.Register("IsShowEditLineButton",
            typeof(bool),
            typeof(TimelineChartView),
            new FrameworkPropertyMetadata(false, (obj, objArgs) =>
            {
                (obj as TimelineChartView).IsShowEditLineButton = (bool)objArgs.NewValue;
            }));

        /// <summary>
        /// Gets or sets property about IsShowEditLineButton property.
        /// </summary>
        public bool IsShowEditLineButton
        {
            get { return (bool)GetValue(IsShowEditLineButtonProperty); }
            set
            {
                // Set IsShowEditLineButton property.
                SetValue(IsShowEditLineButtonProperty, value);

                // Change LineFunctionPanel visible.
                ChangeLineFunctionPanelVisible();

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Dependency Property of IsShowLineSettingButton.
        /// </summary>
        public static readonly DependencyProperty IsShowLineSettingButtonProperty = DependencyProperty.Register("IsShowLineSettingButton",
            typeof(bool),
            typeof(TimelineChartView),
            new FrameworkPropertyMetadata(false, (obj, objArgs) =>
            {
                (obj as TimelineChartView).IsShowLineSettingButton = (bool)objArgs.NewValue;
            }));

        /// <summary>
        /// Gets or sets property about IsShowLineSettingButton property.
        /// </summary>
        public bool IsShowLineSettingButton
        {
            get { return (bool)GetValue(IsShowLineSettingButtonProperty); }
            set
            {
                // Set IsShowLineSettingButton property.
                SetValue(IsShowLineSettingButtonProperty, value);

                // Change LineFunctionPanel visible.
                ChangeLineFunctionPanelVisible();

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Dependency Property of IsShowTitle.
        /// </summary>
        public static readonly DependencyProperty IsShowTitleProperty = DependencyProperty.Register("IsShowTitle",
            typeof(bool),
            typeof(TimelineChartView),
            new FrameworkPropertyMetadata(true, (obj, objArgs) =>
            {
                (obj as TimelineChartView).IsShowTitle = (bool)objArgs.NewValue;
            }));

        /// <summary>
        /// Gets or sets property about IsShowTitle property.
        /// </summary>
        public bool IsShowTitle
        {
            get { return (bool)GetValue(IsShowTitleProperty); }
            set
            {
                // Set IsShowTitle property.
                SetValue(IsShowTitleProperty, value);

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Dependency Property of IsShowOverview.
        /// </summary>
        public static readonly DependencyProperty IsShowOverviewProperty = DependencyProperty.Register("IsShowOverview",
            typeof(bool),
            typeof(TimelineChartView),
            new FrameworkPropertyMetadata(false, (obj, objArgs) =>
            {
                (obj as TimelineChartView).IsShowOverview = (bool)objArgs.NewValue;
            }));

        /// <summary>
        /// Gets or sets property about IsShowOverview property.
        /// </summary>
        public bool IsShowOverview
        {
            get { return (bool)GetValue(IsShowOverviewProperty); }
            set
            {
                // Set IsShowOverview property.
                SetValue(IsShowOverviewProperty, value);

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets property about IsShowTimeAmountButtons property.
        /// </summary>
        public bool IsShowTimeAmountButtons
        {
            get { return m_objModel.IsShowTimeAmountButtons; }
            set
            {
                // Don't update value when it isn't needed.
                if (m_objModel.IsShowTimeAmountButtons == value)
                {
                    return;
                }

                // Set IsShowTimeAmountButtons property.
                m_objModel.IsShowTimeAmountButtons = value;

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets property about IsShowLineFunctionPanel property.
        /// </summary>
        public bool IsShowLineFunctionPanel
        {
            get { return m_objModel.IsShowLineFunctionPanel; }
            set
            {
                // Don't update value when it isn't needed.
                if (m_objModel.IsShowLineFunctionPanel == value)
                {
                    return;
                }

                // Set IsShowLineFunctionPanel property.
                m_objModel.IsShowLineFunctionPanel = value;

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Dependency Property of IsYAxisZeroCenter.
        /// </summary>
        public static readonly DependencyProperty IsYAxisZeroCenterProperty = DependencyProperty.Register("IsYAxisZeroCenter",
            typeof(bool),
            typeof(TimelineChartView),
            new FrameworkPropertyMetadata(false, (obj, objArgs) =>
            {
                (obj as TimelineChartView).IsYAxisZeroCenter = (bool)objArgs.NewValue;
            }));

        /// <summary>
        /// Gets or sets property about IsYAxisZeroCenter property.
        /// </summary>
        public bool IsYAxisZeroCenter
        {
            // Backed by the model rather than GetValue; the dependency-property callback copies
            // bound values in through this setter.
            get { return m_objModel.IsYAxisZeroCenter; }
            set
            {
                // Don't update value when it isn't needed.
                if (m_objModel.IsYAxisZeroCenter == value)
                {
                    return;
                }

                // Set IsYAxisZeroCenter property.
                m_objModel.IsYAxisZeroCenter = value;

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets  property about IsFixDays property.
        /// </summary>
        public bool IsFixedDays
        {
            get
            {
                // There is no separate flag: fixed-days mode is exactly "time-amount buttons
                // hidden".
                return !m_objModel.IsShowTimeAmountButtons;
            }
        }

        /// <summary>
        /// Gets property about IsChartInitialized.
        /// </summary>
        public bool IsChartInitialized { get { return m_objModel.IsChartInitialized; } }

        /// <summary>
        /// Gets property about IsLoading.
        /// </summary>
        public bool IsLoading { get { return m_objModel.IsLoading; } }

        /// <summary>
        /// Gets or sets property about XAxisLabelProvider.
        /// </summary>
        public XAxisLabelProvider XAxisLabelProvider
        {
            get { return m_objModel.XAxisLabelProvider; }
            set
            {
                // Don't update value when it isn't needed.
                if (m_objModel.XAxisLabelProvider == value)
                {
                    return;
                }
                m_objModel.XAxisLabelProvider = value;

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets property about XAxisTickProvider.
        /// </summary>
        public XAxisTickProvider XAxisTickProvider
        {
            get
            {
                return m_objModel.XAxisTickProvider;
            }
            set
            {
                // Don't update value when it isn't needed.
                if (m_objModel.XAxisTickProvider == value)
                {
                    return;
                }

                // Set XAxisTickProvider property.
                m_objModel.XAxisTickProvider = value;

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets property about TechnicalCharts.
        /// </summary>
        public ObservableCollection<TechnicalChartViewModel> TechnicalCharts
        {
            get { return m_objModel.TechnicalCharts; }
            set
            {
                // Set TechnicalCharts.
                m_objModel.TechnicalCharts = value;

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets property about TimeAmountList.
        /// </summary>
        public ObservableCollection<TimeAmountViewModel> TimeAmountList
        {
            get { return m_objModel.TimeAmountList; }
            set
            {
                // Set TimeAmountList.
                m_objModel.TimeAmountList = value;

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Dependency Property of ChartController.
        /// </summary>
        public static readonly DependencyProperty ChartControllerProperty = DependencyProperty.Register("ChartController",
            typeof(TimelineChartController),
            typeof(TimelineChartView),
            new FrameworkPropertyMetadata(null, OnChartControllerChanged));

        /// <summary>
        /// Gets or sets property about controller of view.
        /// </summary>
        public TimelineChartController ChartController
        {
            get { return GetValue(ChartControllerProperty) as TimelineChartController; }

            set { SetValue(ChartControllerProperty, value); }
        }

        /// <summary>
        /// Gets or sets property about IntervalType.
        /// </summary>
        public IntervalType IntervalType
        {
            get
            {
                return m_objModel.IntervalType;
            }
            // The day-range buttons depend on the interval type, so they are rebuilt on every
            // change.
            set
            {
                // Don't update value when it isn't needed.
                if (m_objModel.IntervalType == value)
                {
                    return;
                }

                // Set IntervalType property.
                m_objModel.IntervalType = value;

                // UpdateTimeAmountButton.
                UpdateTimeAmountButton();

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets property about  Mode property.
        /// </summary>
        public ChartMode Mode
        {
            get
            {
                return m_objModel.Mode;
            }
            set
            {
                // Don't update value when it isn't needed.
                if (m_objModel.Mode == value)
                {
                    // OnModeChanged stores the mode, raises PropertyChanged and pushes the mode to
                    // every displayed chart.
                    return;
                }

                // Update value when mode changed.
                OnModeChanged(value);
            }
        }

        /// <summary>
        /// Gets or sets property about YAxisDisplayType property.
        /// </summary>
        public YAxisDisplayType YAxisDisplayType
        {
            get
            {
                return m_objModel.YAxisDisplayType;
            }
            // The percentage display changes the series display values, so they are refreshed
            // here.
            set
            {
                // Don't update value when it isn't needed.
                if (m_objModel.YAxisDisplayType == value)
                {
                    return;
                }

                // Set YAxisDisplayType property.
                m_objModel.YAxisDisplayType = value;

                // Update annotations.
                UpdateAnnotations();
            }
        }

        /// <summary>
        /// Gets or sets property about VisibleRange property.
        /// </summary>
        public IndexRange VisibleRange
        {
            get
            {
                return m_objModel.VisibleRange;
            }
            // Proposed values pass through the mouse check and clamps before reaching the model.
            set
            {
                // call for correct min max.
                OnVisibleRange(value.Min, value.Max);

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Get or set the visible range  when not scrolling chart.
        /// </summary>
        public IndexRange VisibleRangeLimit
        {
            // Non-null only in fixed-days mode; UpdateLine and CheckIsLoading use its Min as the
            // left edge.
            get { return m_objModel.VisibleRangeLimit; }
            set
            {
                // Set VisibleRangeLimit.
                m_objModel.VisibleRangeLimit = value;

                // RaisePropertyChanged
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets RefreshChartDataCommand property.
        /// </summary>
        public ICommand RefreshChartDataCommand
        {
            get
            {
                return m_objRefreshChartDataCommand;
            }
        }

        /// <summary>
        /// Gets ChartMouseMoveCommand property.
        /// </summary>
        public ICommand ChartMouseMoveCommand
        {
            get
            {
                return m_objChartMouseMoveCommand;
            }
        }

        /// <summary>
        /// Gets ChartMouseLeaveCommand property.
        /// </summary>
        public ICommand ChartMouseLeaveCommand
        {
            get
            {
                return m_objChartMouseLeaveCommand;
            }
        }

        /// <summary>
        /// Gets ChartMouseDownCommand property.
        /// </summary>
        public ICommand ChartMouseDownCommand
        {
            get
            {
                return m_objChartMouseDownCommand;
            }
        }

        /// <summary>
        /// Gets ChartMouseUpCommand property.
        /// </summary>
        public ICommand ChartMouseUpCommand
        {
            get
            {
                return m_objChartMouseUpCommand;
            }
        }

        /// <summary>
        /// Gets GoToLastPointCommand property.
        /// </summary>
        public ICommand GoToLastPointCommand
        {
            get
            {
                return m_objGoToLastPointCommand;
            }
        }

        /// <summary>
        /// Gets OpenChartSettingCommand property.
        /// </summary>
        public ICommand OpenChartSettingCommand
        {
            get
            {
                return m_objOpenChartSettingCommand;
            }
        }

        /// <summary>
        /// Gets OpenTimePickerWindowCommand property.
        /// </summary>
        public ICommand OpenTimePickerWindowCommand
        {
            get
            {
                return m_objOpenTimePickerWindowCommand;
            }
        }

        /// <summary>
        /// Gets RequestAddNewLineCommand property.
        /// </summary>
        public ICommand RequestAddNewLineCommand
        {
            get
            {
                return m_objRequestAddNewLineCommand;
            }
        }

        /// <summary>
        /// Gets RequestDeleteChartCommand property.
        /// </summary>
        public ICommand RequestDeleteChartCommand
        {
            get
            {
                return m_objRequestDeleteChartCommand;
            }
        }

        /// <summary>
        /// Gets FixedDaysClickCommand property.
        /// </summary>
        public ICommand FixedDaysClickCommand
        {
            get
            {
                return m_objFixedDaysClickCommand;
            }
        }
        #endregion Property

        /// <summary>
        /// Initializes a new instance of the <see cref="TimelineChartView" /> class.
        /// </summary>
        public TimelineChartView()
        {
            // UI initialize.
            InitializeComponent();
            // The DataContext is set on the inner grid, not on the control, so bindings on this
            // control's dependency properties still resolve against the parent's context.
            m_objGrid.DataContext = this;

            // Initial.
            CurrentTimeAmount = 0;
            TechnicalCharts = new ObservableCollection<TechnicalChartViewModel>();
            TimeAmountList = new ObservableCollection<TimeAmountViewModel>();
            ChartVerticalLineVisible = true;
            ChartHorizontalLineVisible = true;
            ChartCrossLineVisible = true;
            m_bIsMouseDown = false;
            // m_objSetting must exist before Initial and AddChart run; the setting passed to
            // Initial is copied into it field by field.
            m_objSetting = new TechnicalCharSetting();
            IsShowSecInterval = true;
            m_objModel.IsLoading = false;
            m_objModel.IsChartInitialized = false;
            m_objModel.IsShowTimeAmountButtons = true;
            Mode = ChartMode.None;
            IntervalType = IntervalType.Minute;
            YAxisDisplayType = YAxisDisplayType.Price;
            // Written to the model directly, since the clamps need chart data that does not exist
            // yet.
            m_objModel.VisibleRange = new IndexRange(0, m_iMinVisibleRange);
            XAxisLabelProvider = new XAxisLabelProvider();
            XAxisTickProvider = new XAxisTickProvider(this);
            Interval = 1;

            // Initial commnad.
            m_objRefreshChartDataCommand = new RelayCommand(OnRefreshChartData);
            m_objChartMouseMoveCommand = new RelayCommand(OnChartMouseMove);
            m_objChartMouseLeaveCommand = new RelayCommand(OnChartMouseLeave);
            m_objChartMouseDownCommand = new RelayCommand(OnChartMouseDown);
            m_objChartMouseUpCommand = new RelayCommand(OnChartMouseUp);
            m_objTimeAmountClickCommand = new DelegateCommand<int>(OnTimeAmountClick);
            m_objGoToLastPointCommand = new RelayCommand(GoToLastPoint);
            m_objOpenChartSettingCommand = new RelayCommand(OnOpenChartSetting);
            m_objRequestAddNewLineCommand = new DelegateCommand<string>(OnRequestAddNewLine);
            m_objRequestDeleteChartCommand = new DelegateCommand<string>(OnRequestDeleteChart);
            m_objFixedDaysClickCommand = new DelegateCommand<int>(OnFixedDaysClick);
            // The IntervalConverter resource reports interval changes to OnIntervalChanged through
            // the handler attached below.
            m_objOpenTimePickerWindowCommand = new RelayCommand(OnOpenTimePickerWindow);

            // Set IntervalConverter event.
            (FindResource("IntervalConverter") as IntervalConverter).OnIntervalChanged += OnIntervalChanged;

            // Initial setting.
            Initial(new TechnicalCharSetting());
        }

        /// <summary>
        /// Initial chart setting.
        /// </summary>
        /// <param name="objSetting">Source setting.</param>
        public void Initial(TechnicalCharSetting objSetting)
        {
            // Resetting this flag makes the next new slot in AddPoint count as a new day. A null
            // setting changes nothing else.
            m_bNewDayPointData = false;

            // Check setting.
            if (objSetting != null)
            {
                // Copy days setting with default.
                m_objSetting.DaysForSec = objSetting.DaysForSec ?? new List<int> { 1, 2, 5 };
                // Missing lists fall back to 1, 2 and 5 days for second bars and 1, 2, 5 and 30
                // days for minute bars.
                m_objSetting.DaysForMin = objSetting.DaysForMin ?? new List<int> { 1, 2, 5, 30 };

                // Copy trading time info.
                m_objSetting.TradingTimeInfo = objSetting.TradingTimeInfo ?? new List<TradingTimeInfo>();

                // Refresh charts.
                ClearAllChartData();
                // Rebuild the buttons and push the trading times to every displayed chart after
                // their data is cleared. The range is then reset to 0..30 directly in the model.
                UpdateTimeAmountButton();
                UpdateTradingTimeInfo();
                m_objModel.VisibleRange = new IndexRange(0, m_iMinVisibleRange);
            }
        }

        /// <summary>
        /// Change LineFunctionPanel visible.
        /// </summary>
        private void ChangeLineFunctionPanelVisible()
        {
            IsShowLineFunctionPanel = IsShowDeleteLineButton | IsShowEditLineButton | IsShowLineSettingButton;
        }

        /// <summary>
        /// Update trading time info.
        /// </summary>
        private void UpdateTradingTimeInfo()
        {
            lock (m_objLock_TechnicalCharts)
            {
                for (int i = 0; i < TechnicalCharts.Count; i++)
                {
                    TechnicalCharts[i].UpdateTradingTimeInfo(m_objSetting.TradingTimeInfo);
                }
            }
        }

        /// <summary>
        /// Clear all chart data.
        /// </summary>
        private void ClearAllChartData()
        {
            lock (m_objLock_TechnicalCharts)
            {
                for (int i = 0; i < TechnicalCharts.Count; i++)
                {
                    TechnicalCharts[i].ClearAllLineData();
                }
            }
        }

        /// <summary>
        /// Call event of display interval changed.
        /// </summary>
        /// <param name="iInterval"> Target interval. </param>
        /// <param name="enumType"> Target type.</param>
        internal void SetDisplayInterval(int iInterval, IntervalType enumType)
        {
            // Call event of display interval changed
            OnIntervalChanged(iInterval, enumType);
        }

        /// <summary>
        /// Get all chart names.
        /// </summary>
        /// <returns>List of chart names.</returns>
        internal List<string> GetAllChartNames()
        {
            // Return all chart name.
            return m_mapTechnicalCharts.Keys.ToList();
        }

        /// <summary>
        /// The outside needs to add technical chart.
        /// </summary>
        /// <param name="strName">Technical chart name</param>
        /// <param name="iYAxisDecimalPoint">Decimal point of Y axis</param>
        /// <returns>Whether the operation was added successfully</returns>
        internal bool AddChart(string strName, int iYAxisDecimalPoint)
        {
            m_objLog.WriteLog("Name:" + strName);

            // Chart names are unique; a duplicate returns false and changes nothing.
            if (!m_mapTechnicalCharts.ContainsKey(strName))
            {
                // Check is empty.
                var isEmpty = false;
                lock (m_objLock_TechnicalCharts)
                {
                    // Passed to the new chart as its last constructor argument; true only when no
                    // chart is displayed yet.
                    isEmpty = TechnicalCharts.Count == 0;
                }

                // Create TechnicalChart.
                var tChart = new TechnicalChartViewModel(strName, this.GetHashCode().ToString(), iYAxisDecimalPoint, this, m_objSetting.DaysForMin.Last(), m_objSetting.DaysForSec.Last(), m_objSetting.TradingTimeInfo, isEmpty);
                // The constructor above took the last entries of DaysForMin and DaysForSec, which
                // are 30 and 5 with the defaults. The chart also copies the current interval, mode
                // and button settings.
                tChart.SetDisplayInterval(Interval, IntervalType);
                tChart.IsShowAddNewLineButton = IsShowAddNewLineButton;
                tChart.IsShowDeleteChartButton = IsShowDeleteChartButton;

                // Set mode in chart.
                tChart.SetMode(Mode);

                // Setting event.
                tChart.NeedMoreData += OnNeedMoreData;
                tChart.LineVisibleChanged += OnLineVisibleChanged;
                tChart.RequestDeleteLine += OnRequestDeleteLine;
                tChart.RequestEditLine += OnRequestEditLine;
                tChart.RequestLineSetting += OnRequestLineSetting;

                // Add dictionary.
                m_mapTechnicalCharts.TryAdd(strName, tChart);
                m_arrChartOrder.Add(strName);

                // Add TechnicalChart.
                TechnicalCharts.Add(tChart);

                // Adjust the height of each source.
                FitAllChart();
                // FitAllChart rebuilds TechnicalCharts in the display order, so a new chart goes
                // last, and a chart that is not visible is dropped from the list again.
                return true;
            }
            m_objLog.WriteLog("the name has existed");
            return false;
        }
      
        /// <summary>
        /// Event of request delete line
        /// </summary>
        /// <param name="strChartName">Chart name</param>
        /// <param name="strLineName">Line name</param>
        private void OnRequestDeleteLine(string strChartName, string strLineName)
        {
            // Checck event is null.
            if (RequestDeleteLine != null)
            {
                RequestDeleteLine(strChartName, strLineName);
            }
        }

        /// <summary>
        /// Event of request edit line.
        /// </summary>
        /// <param name="strChartName">Chart name</param>
        /// <param name="strLineName">Line name</param>
        private void OnRequestEditLine(string strChartName, string strLineName)
        {
            // Checck event is null.
            if (RequestEditLine != null)
            {
                RequestEditLine(strChartName, strLineName);
            }
        }

        /// <summary>
        /// Event of request line setting.
        /// </summary>
        /// <param name="strChartName">Chart name</param>
        /// <param name="strLineName">Line name</param>
        private void OnRequestLineSetting(string strChartName, string strLineName)
        {
            // Checck event is null.
            if (RequestLineSetting != null)
            {
                RequestLineSetting(strChartName, strLineName);
            }
        }

        /// <summary>
        /// Delete technical chart.
        /// </summary>
        /// <param name="strName"> Technical chart name.</param>
        /// <returns> Whether the operation was successful.</returns>
        internal bool DeleteChart(string strName)
        {
            m_objLog.WriteLog("Name:" + strName);

            // Check whether the technical chart of the given name exists.
            if (m_mapTechnicalCharts.ContainsKey(strName))
            {
                // Setting event.
                m_mapTechnicalCharts[strName].NeedMoreData -= OnNeedMoreData;
                // All five handlers are detached before removal, so the removed chart can no
                // longer raise requests through this view.
                m_mapTechnicalCharts[strName].LineVisibleChanged -= OnLineVisibleChanged;
                m_mapTechnicalCharts[strName].RequestDeleteLine -= OnRequestDeleteLine;
                m_mapTechnicalCharts[strName].RequestEditLine -= OnRequestEditLine;
                m_mapTechnicalCharts[strName].RequestLineSetting -= OnRequestLineSetting;

                // Remove map.
                m_mapTechnicalCharts.TryRemove(strName, out TechnicalChartViewModel objTechnicalChart);
                m_arrChartOrder.Remove(strName);

                // Adjust the height of each source.
                FitAllChart();

                // Return true , means success
                return true;
            }

            // Return false , means failure
            m_objLog.WriteLog("the chart doesn't exist");
            return false;
        }

        /// <summary>
        ///  Get the technical chart of the specified name.
        /// </summary>
        /// <param name="strName"> Technical chart name.</param>
        /// <returns> Technical chart.</returns>
        internal TechnicalChartViewModel GetChart(string strName)
        {
            // Get chart from dictionary.
            if (m_mapTechnicalCharts.ContainsKey(strName))
            {
                return m_mapTechnicalCharts[strName];
            }

            return null;
        }

        /// <summary>
        /// Event about  visible change.
        /// </summary>
        /// <param name="strTitle">Chart name</param>
        /// <param name="strName">Line name</param>
        /// <param name="bIsLineVisible">Visible</param>
        private void OnLineVisibleChanged(string strTitle, string strName, bool bIsLineVisible)
        {
            if (bIsLineVisible)
            {
                // Process insufficient data for load more data.
                ProcessInsufficientData();
            }
        }

        /// <summary>
        /// Event of require more data.
        /// </summary>
        /// <param name="strTitle">Chart name</param>
        /// <param name="strName">Line name</param>
        /// <param name="enumIntervalType">Interval type</param>
        private void OnNeedMoreData(string strTitle, string strName, IntervalType enumIntervalType)
        {
            // Call require more data event.
            if (NeedMoreData != null)
            {
                NeedMoreData(strTitle, strName, enumIntervalType);
            }
        }

        /// <summary>
        /// The outside needs to add line.
        /// </summary>
        /// <param name="strChartName"> Technical chart name.</param>
        /// <param name="strLineName">Line name</param>
        /// <param name="daColor">Color</param>
        /// <param name="bIsSecondaryYAxis">Using secondary y axis, default is false.</param>
        /// <returns>Whether the operation was added successfully</returns>
        internal bool AddLine(string strChartName, string strLineName, Color daColor, bool bIsSecondaryYAxis)
        {
            m_objLog.WriteLog("ChartName:" + strChartName + ", LineName:" + strLineName);

            // Check whether the technical chart of the given name exists.
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // Create Line.
                m_mapTechnicalCharts[strChartName].CreateLine(strLineName, daColor, bIsSecondaryYAxis);

                // Return true , means success
                return true;
            }

            // Return false , means failure
            m_objLog.WriteLog("the chart doesn't exist");
            return false;
        }

        /// <summary>
        /// Get chart all serial infos.
        /// </summary>
        /// <param name="strChartName">Chart name.</param>
        /// <returns>List of serial info.</returns>
        internal List<KeyValuePair<string, Type>> GetChartAllSeriesInfos(string strChartName)
        {
            m_objLog.WriteLog("ChartName:" + strChartName);

            // Check whether the technical chart of the given name exists.
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // Get all serial infos.
                return m_mapTechnicalCharts[strChartName].GetAllSeriesInfos();
            }

            // Return empty list , means failure
            m_objLog.WriteLog("the chart doesn't exist");
            return new List<KeyValuePair<string, Type>>();
        }

        /// <summary>
        /// Get line original data.
        /// </summary>
        /// <param name="strChartName"> Chart name.</param>
        /// <param name="strLineName"> Line name.</param>
        /// <param name="enumType">Interval type.</param>
        /// <returns>Sorted data dictionary.</returns>
        internal SortedDictionary<DateTime, double> GetSourceData(string strChartName, string strLineName, IntervalType enumType)
        {
            m_objLog.WriteLog("ChartName:" + strChartName + ", LineName:" + strLineName);

            // Check whether the technical chart of the given name exists.
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // Get data by line name and interval type.
                return m_mapTechnicalCharts[strChartName].GetSourceData(strLineName, enumType);
            }

            // Return empty data , means failure
            m_objLog.WriteLog("the chart doesn't exist");
            return new SortedDictionary<DateTime, double>();
        }

        /// <summary>
        /// The outside needs to add column.
        /// </summary>
        /// <param name="strChartName"> Technical chart name.</param>
        /// <param name="strColumnName"> Column name.</param>
        /// <param name="paletteProvider">The palette provider for visualize and use color.</param>
        /// <param name="bIsSecondaryYAxis">Using secondary y axis, default is false.</param>
        /// <returns>Whether the operation was added successfully.</returns>
        internal bool AddColumn(string strChartName, string strColumnName, IPaletteProvider paletteProvider, bool bIsSecondaryYAxis)
        {
            m_objLog.WriteLog("ChartName:" + strChartName + ", LineName:" + strColumnName);

            // Check whether the technical chart of the given name exists.
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // Create Line.
                m_mapTechnicalCharts[strChartName].CreateColumn(strColumnName, paletteProvider, bIsSecondaryYAxis);

                // Return true , means success
                return true;
            }

            // Return false , means failure
            m_objLog.WriteLog("the chart doesn't exist");
            return false;
        }

        /// <summary>
        /// The outside needs to add a point to the specified line.
        /// </summary>
        /// <param name="strChartName">Technical chart name</param>
        /// <param name="strLineName">Line name</param>
        /// <param name="daTime">Point's corresponding time</param>
        /// <param name="dValue">Point's corresponding value</param>
        /// <returns>Whether the operation was successful</returns>
        internal bool AddPoint(string strChartName, string strLineName, DateTime daTime, double dValue)
        {
            // Try get chart by chart name.
            if (m_mapTechnicalCharts.TryGetValue(strChartName, out TechnicalChartViewModel objTechnicalChart))
            {
                // Update XAxisLabelProvider last time.
                if (!IsFixedDays && daTime > XAxisLabelProvider.DisplayLimitTime)
                {
                    // DisplayLimitTime only ever moves forward, and it is left untouched in
                    // fixed-days mode.
                    XAxisLabelProvider.DisplayLimitTime = daTime;
                }

                // Get series count.
                var iSeriesCountBak = GetMaxSeriesCount();

                // Call TechnicalChart add Point.
                objTechnicalChart.DrawPoint(strLineName, daTime, dValue);

                // Check whether the series count change.
                var iDiff = GetMaxSeriesCount() - iSeriesCountBak;

                // Check fix days mode or time amount mode.
                if (IsFixedDays || CurrentTimeAmount != 0)
                {
                    // Get open time.
                    Time objOpenTime;
                    // iDiff > 0 means the point created a new slot rather than updating the last
                    // one. Only then is the new-day check below worth doing, and only when an open
                    // time for the current interval is known.
                    if (iDiff > 0 && GlobalFunction.GetOpenTime(m_objSetting.TradingTimeInfo, IntervalType, Interval, out objOpenTime))
                    {
                        // Adjust time.
                        var objAdjustTime = AdjustPeriodTime(daTime, IntervalType, Interval, true);

                        // Check time is first point of new day.
                        if (!m_bNewDayPointData || (objAdjustTime.Hour == objOpenTime.Hours && objAdjustTime.Minute == objOpenTime.Minutes && objAdjustTime.Second == objOpenTime.Seconds))
                        {
                            // The first new slot after Initial counts as a new day whatever its
                            // time. Later slots count only when their rounded time equals the
                            // session open time to the second.
                            m_bNewDayPointData = true;

                            int iStartIndex;
                            int iEndIndex;
                            if (IsFixedDays)
                            {
                                // Fill blank time.
                                lock (m_objLock_TechnicalCharts)
                                {
                                    foreach (var iTem in TechnicalCharts)
                                    {
                                        // Fill today's trading times on every displayed chart
                                        // before counting. This way GetMaxSeriesCount and the
                                        // limit's end index below include the filled slots.
                                        iTem.FillAllSeriesTodayTradingTimes();
                                    }
                                }

                                // Get max time count.
                                var iMaxSeriesCount = GetMaxSeriesCount();

                                // Get start and end index by chart.
                                iStartIndex = objTechnicalChart.GetStartIndexByDays(FixedDays);
                                iEndIndex = iMaxSeriesCount - 1;

                                // Set visible range limit.
                                VisibleRangeLimit = new IndexRange(iStartIndex, iEndIndex);
                            }
                            else
                            {
                                // Convert time amount to start count.
                                iStartIndex = objTechnicalChart.GetStartIndexByDays(CurrentTimeAmount);
                                var iMaxSeriesCount = GetMaxSeriesCount();

                                // Increase some space.
                                var iSpace = iMaxSeriesCount - iStartIndex;
                                // Time-amount mode leaves 20% of the shown width empty on the
                                // right. For example, 400 slots with a start of 100 show 300 slots
                                // and end at 400 + 60 = 460.
                                iEndIndex = iMaxSeriesCount + Convert.ToInt32(iSpace * 0.2);
                            }

                            // Adjust visible range with max range.
                            m_objLog.WriteLog(string.Format("New day. FixedDays:{0}, CurrentTimeAmount:{1}, ", FixedDays, CurrentTimeAmount) +
                                            string.Format("time:{0}, openTime:{1}, min:{2}, max:{3}", objAdjustTime, objOpenTime, iStartIndex, iEndIndex));
                            UpdateVisibleRange(iStartIndex, iEndIndex);

                            // Fit all chart time.
                            FitChartTime();

                            // Call update line.
                            UpdateLine(IsFixedDays);
                            // Return early so the auto-scroll below does not shift the range that
                            // was just set.
                            return true;
                        }
                    }
                }

                // Auto-scroll only while the view follows the newest data. While the
                // go-to-last-point button is shown, the right edge is more than one slot before
                // the end and the view stays put.
                if (!IsShowGoToLastPoint && iDiff > 0)
                {
                    AutoMoveVisibleRange(iDiff);
                }

                // Return true , means success
                return true;
            }

            // Return false , means failure
            m_objLog.WriteLog("the chart doesn't exist");
            return false;
        }

        /// <summary>
        /// Adjust time to integral multiple , greater than the input time.
        /// </summary>
        /// <param name="objTime"> Input time. </param>
        /// <param name="enumIntervalType"> Input interval type.</param>
        /// <param name="iInterval"> Input interval.</param>
        /// <param name="bIsRealTime"> Is realtime.</param>
        /// <returns> Adjusted time.</returns>
        private DateTime AdjustPeriodTime(DateTime objTime, IntervalType enumIntervalType, int iInterval, bool bIsRealTime = false)
        {
            try
            {
                // Intial 0 make error by devide, default 1.
                if (iInterval == 0)
                {
                    // Interval 0 is the value OnFixedDaysClick leaves behind; it is treated as 1
                    // so the divisions below stay defined.
                    iInterval = 1;
                }

                // Sec period.
                int iSec;
                double iAddSec;
                DateTime objResult;
                if (enumIntervalType == IntervalType.Second)
                {
                    // Calc add second.
                    iSec = objTime.Second;
                    if (iInterval != 1)
                    {
                        // Round the second up to the next multiple of the interval. For example,
                        // second 47 with interval 5 gives ceil(9.4) * 5 = 50, so 3 seconds are
                        // added. A result of 60 rolls over into the next minute through
                        // AddSeconds.
                        iSec = (int)Math.Ceiling((decimal)objTime.Second / iInterval) * iInterval;
                    }
                    iAddSec = iSec - objTime.Second;
                    objResult = objTime.AddSeconds(iAddSec);
                }
                // Min period.
                else
                {
                    if (bIsRealTime)
                    {
                        // For live ticks, remember whether the raw time passes CanDraw. If it does
                        // but the converted minute time no longer passes, step back one minute so
                        // the tick stays inside a drawable period.
                        var iCanDraw = GlobalFunction.CanDraw(objTime, m_objSetting.TradingTimeInfo);
                        objTime = GlobalFunction.ConvertToMinTime(objTime);
                        if (iCanDraw && !GlobalFunction.CanDraw(objTime, m_objSetting.TradingTimeInfo))
                        {
                            objTime = objTime.AddMinutes(-1);
                        }
                    }
                    else
                    {
                        objTime = GlobalFunction.ConvertToZeroSecond(objTime);
                    }

                    // Calc add min.
                    iSec = (int)Math.Ceiling((decimal)objTime.Minute / iInterval) * iInterval;
                    iAddSec = iSec - objTime.Minute;
                    objResult = objTime.AddMinutes(iAddSec);
                }

                // Return .
                return objResult;
            }
            catch (Exception e)
            {
                // Any failure makes the caller receive default(DateTime), whose hour, minute and
                // second are all 0.
                m_objLog.WriteLog(string.Format("{0}", e));
            }

            // Failure return default time.
            return default(DateTime);
        }

        /// <summary>
        /// Get whether you have received the first data.
        /// </summary>
        /// <param name="strChartName">Technical chart name</param>
        /// <param name="strLineName">Line name</param>
        /// <returns>Return whether it was received</returns>
        internal bool IsReceiveFirstData(string strChartName, string strLineName)
        {
            // Check whether the technical chart of the given name exists.
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // Return the result of the query
                return m_mapTechnicalCharts[strChartName].IsReceiveFirstData(strLineName);
            }

            // Return false , means failure
            m_objLog.WriteLog("the chart doesn't exist");
            return false;
        }

        /// <summary>
        /// 設定已收到第一筆 Tick
        /// </summary>
        /// <param name="strChartName">技線圖名稱</param>
        /// <param name="strLineName">線條名稱</param>
        internal void SetLineCanDrawData(string strChartName, string strLineName)
        {
            // 檢查傳入之名稱對應的技線圖是否存在
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // 呼叫技線圖中線條的設定是否已收到第一筆 Tick
                m_mapTechnicalCharts[strChartName].SetLineCanDrawData(strLineName);

                // 回傳成功
                return;
            }

            // 技線圖不存在
            m_objLog.WriteLog("the chart doesn't exist");
        }

        /// <summary>
        /// 自動移動可視範圍
        /// </summary>
        /// <param name="offset">偏移量</param>
        private void AutoMoveVisibleRange(int offset)
        {
            // Check offset.
            if (offset <= 0)
            {
                return;
            }

            // Get range.
            int iMin;
            int iMax;
            // With fewer than 30 slots, the view is pinned to slots 0..30.
            if (GetMaxSeriesCount() < m_iMinVisibleRange)
            {
                iMin = 0;
                iMax = m_iMinVisibleRange;
            }
            else if (IsFixedDays || CurrentTimeAmount != 0)
            {
                // Fixed-days and time-amount modes keep the left edge and widen to the right. For
                // example, 100..160 with 2 new slots becomes 100..162.
                iMin = m_objModel.VisibleRange.Min;
                iMax = m_objModel.VisibleRange.Max + offset;
            }
            else
            {
                // Free mode slides the whole window, so 100..160 becomes 102..162. The model is
                // written directly, skipping the clamps in OnVisibleRange.
                iMin = m_objModel.VisibleRange.Min + offset;
                iMax = m_objModel.VisibleRange.Max + offset;
            }

            // Set.
            m_objModel.VisibleRange = new IndexRange(iMin, iMax);

            // RaisePropertyChanged
            RaisePropertyChanged("VisibleRange");
        }

        /// <summary>
        /// Add historical data.
        /// </summary>
        /// <param name="strChartName">Technical chart name</param>
        /// <param name="strLineName">Line name</param>
        /// <param name="arrData">Historical data</param>
        /// <param name="enumType">Historical data time increment type</param>
        /// <returns>Whether the operation was added successfully</returns>
        internal bool AddHistoryData(string strChartName, string strLineName, List<PointData> arrData, IntervalType enumType)
        {
            // Check whether the technical chart of the given name exists.
            if (m_mapTechnicalCharts.ContainsKey(strChartName) && arrData.Count > 0)
            {
                // Update XAxisLabelProvider last time.
                if (!IsFixedDays && arrData.Last().TradeingTime > XAxisLabelProvider.DisplayLimitTime)
                {
                    // The last item is taken as the newest time; DisplayLimitTime only moves
                    // forward and is left alone in fixed-days mode.
                    XAxisLabelProvider.DisplayLimitTime = arrData.Last().TradeingTime;
                }

                // Add history data by chart.
                m_mapTechnicalCharts[strChartName].AddHistoryData(strLineName, arrData, enumType);

                // Process insufficient data for load data.
                ProcessInsufficientData();

                // Return true , means success
                return true;
            }

            // Return false , means failure
            m_objLog.WriteLog("the chart doesn't exist");
            return false;
        }

        /// <summary>
        /// Change the rendering order where the technical chart is located.
        /// </summary>
        /// <param name="arrChartName"> List. Technical chart name. Arrange in the list from top to bottom.</param>
        internal void ChangePosition(List<string> arrChartName)
        {
            m_objLog.WriteLog(string.Join(",", arrChartName));

            // Check the collection of parameters.
            if (arrChartName.Count == 0)
            {
                // Return nothing.
                return;
            }

            // Create new ConcurrentDictionary.
            var mapTechnicalCharts = new ConcurrentDictionary<string, TechnicalChartViewModel>();

            // Push new charts and remove exist one.
            foreach (var strItem in arrChartName)
            {
                if (m_mapTechnicalCharts.ContainsKey(strItem))
                {
                    mapTechnicalCharts[strItem] = m_mapTechnicalCharts[strItem];
                }
                // Removing listed names from the old map leaves only unlisted charts for the
                // second loop; names not in the map are skipped.
                m_mapTechnicalCharts.TryRemove(strItem, out TechnicalChartViewModel objTChart);
            }

            // Push old charts.
            foreach (var objItem in m_mapTechnicalCharts)
            {
                // Charts not named in the list follow the listed ones.
                mapTechnicalCharts[objItem.Key] = objItem.Value;
            }

            // Update map and display order.
            m_arrChartOrder = arrChartName.Where(mapTechnicalCharts.ContainsKey).Distinct().Concat(m_arrChartOrder.Except(arrChartName)).ToList();
            m_mapTechnicalCharts = mapTechnicalCharts;

            // Adjust the height of each source.
            FitAllChart();
        }

        /// <summary>
        /// 設定技線圖是否可視
        /// </summary>
        /// <param name="strChartName">技線圖名稱</param>
        /// <param name="bIsVisible">是否可視</param>
        /// <returns>設定是否成功</returns>
        internal bool SetChartVisible(string strChartName, bool bIsVisible)
        {
            m_objLog.WriteLog(string.Format("Name:{0}, IsVisible:{1}", strChartName, bIsVisible));

            // 檢查傳入之名稱對應的技線圖是否存在
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // 設定傳入之名稱對應的技線圖是否可視
                m_mapTechnicalCharts[strChartName].IsVisible = bIsVisible;

                // 調整各線條高度
                FitAllChart();

                // 回傳成功
                return true;
            }

            // then return false , means failure
            m_objLog.WriteLog("the chart doesn't exist");
            return false;
        }

        /// <summary>
        /// 取得技線圖是否可視
        /// </summary>
        /// <param name="strChartName">技線圖名稱</param>
        /// <returns>是否是可視的</returns>
        internal bool GetChartVisible(string strChartName)
        {
            m_objLog.WriteLog("Name:" + strChartName);

            // 檢查傳入之名稱對應的技線圖是否存在
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // 回傳查詢結果，為可視則回傳 true，回傳 false 則反之
                return m_mapTechnicalCharts[strChartName].IsVisible;
            }

            // 回傳 false，代表失敗
            m_objLog.WriteLog("the chart doesn't exist");
            return false;
        }

        /// <summary>
        /// 設定技線圖內的線條是否可視
        /// </summary>
        /// <param name="strChartName">技線圖名稱</param>
        /// <param name="strLineName">線條名稱</param>
        /// <param name="bIsVisible">是否可視</param>
        /// <param name="checkMoreData">是否檢查需要更多資料</param>
        /// <returns>設定是否成功</returns>
        internal bool SetLineVisible(string strChartName, string strLineName, bool bIsVisible, bool checkMoreData)
        {
            m_objLog.WriteLog(string.Format("Name:{0}, LineName:{1}, IsVisible:{2}", strChartName, strLineName, bIsVisible));

            // 檢查傳入之名稱對應的技線圖是否存在
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // 呼叫技線圖內部設定是否可視
                m_mapTechnicalCharts[strChartName].SetLineVisible(strLineName, bIsVisible);

                // More data is checked only when a line is made visible and the caller asks for
                // it.
                if (bIsVisible & checkMoreData)
                {
                    // Process insufficient data for load more data.
                    ProcessInsufficientData();
                }

                // 回傳成功
                return true;
            }

            // 回傳失敗
            m_objLog.WriteLog("the chart doesn't exist");
            return false;
        }

        /// <summary>
        /// 取得技線圖內的線條是否可視
        /// </summary>
        /// <param name="strChartName">技線圖名稱</param>
        /// <param name="strLineName">線條名稱</param>
        /// <returns>是否是可視的</returns>
        internal bool GetLineVisible(string strChartName, string strLineName)
        {
            m_objLog.WriteLog("Name:" + strChartName + ", LineName:" + strLineName);

            // 檢查傳入之名稱對應的技線圖是否存在
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // 呼叫技線圖內部取得是否可視
                return m_mapTechnicalCharts[strChartName].GetLineVisible(strLineName);
            }

            // 回傳 false，代表失敗
            m_objLog.WriteLog("the chart doesn't exist");
            return false;
        }

        /// <summary>
        /// Get line axis id.
        /// </summary>
        /// <param name="strChartName">技線圖名稱</param>
        /// <param name="strLineName">線條名稱</param>
        /// <param name="axis">軸</param>
        /// <returns>Axis id.</returns>
        internal string GetLineAxisId(string strChartName, string strLineName, string axis)
        {
            m_objLog.WriteLog("Name:" + strChartName + ", LineName:" + strLineName);

            // 檢查傳入之名稱對應的技線圖是否存在
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // 呼叫技線圖內部取得軸 id
                return m_mapTechnicalCharts[strChartName].GetLineAxisId(strLineName, axis);
            }

            // 回傳預設軸，代表失敗
            m_objLog.WriteLog("the chart doesn't exist");
            // Returned when the chart name is unknown.
            return "PrimaryAxis";
        }

        /// <summary>
        /// Set line axis id.
        /// </summary>
        /// <param name="strChartName">技線圖名稱</param>
        /// <param name="strLineName">線條名稱</param>
        /// <param name="axis">軸</param>
        /// <param name="axisId">軸 id</param>
        internal void SetLineAxisId(string strChartName, string strLineName, string axis, string axisId)
        {
            m_objLog.WriteLog("Name:" + strChartName + ", LineName:" + strLineName);

            // 檢查傳入之名稱對應的技線圖是否存在
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // 呼叫技線圖內部設定軸 id
                m_mapTechnicalCharts[strChartName].SetLineAxisId(strLineName, axis, axisId);
            }
            m_objLog.WriteLog("the chart doesn't exist");
        }

        /// <summary>
        /// 設定技線圖內的線條樣式
        /// </summary>
        /// <param name="strChartName">技線圖名稱</param>
        /// <param name="strLineName">線條名稱</param>
        /// <param name="objColor">顏色</param>
        /// <param name="iThickness">線粗</param>
        /// <returns>設定是否成功</returns>
        internal bool SetLineStyle(string strChartName, string strLineName, Color objColor, int iThickness)
        {
            m_objLog.WriteLog(string.Format("Name:{0}, LineName:{1}, IsVisible:{2}, Thickness:{3}", strChartName, strLineName, objColor, iThickness));

            // 檢查傳入之名稱對應的技線圖是否存在
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // 呼叫技線圖內部設定顏色與線粗
                m_mapTechnicalCharts[strChartName].SetLineStyle(strLineName, objColor, iThickness);

                // 回傳成功
                return true;
            }

            // 回傳失敗
            m_objLog.WriteLog("the chart doesn't exist");
            return false;
        }

        /// <summary>
        /// 取得技線圖內的線條樣式
        /// </summary>
        /// <param name="strChartName">技線圖名稱</param>
        /// <param name="strLineName">線條名稱</param>
        /// <param name="objColor">顏色</param>
        /// <param name="iThickness">線粗</param>
        /// <returns>取得是否成功</returns>
        internal bool GetLineStyle(string strChartName, string strLineName, out Color objColor, out int iThickness)
        {
            m_objLog.WriteLog("Name:" + strChartName + ", LineName:" + strLineName);

            // 檢查傳入之名稱對應的技線圖是否存在
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // 呼叫技線圖內部取得顏色與線粗
                m_mapTechnicalCharts[strChartName].GetLineStyle(strLineName, out objColor, out iThickness);

                // 回傳成功
                return true;
            }

            // 回傳 false，代表失敗
            m_objLog.WriteLog("the chart doesn't exist");

            // Color default to red.
            objColor = Colors.Red;

            //  Thickness default to 1.
            iThickness = 1;
            return false;
        }

        /// <summary>
        /// Get technical chart line style type.
        /// </summary>
        /// <param name="strChartName">技線圖名稱</param>
        /// <param name="strLineName">線條名稱</param>
        /// <param name="styleType">樣式類型</param>
        /// <returns>{bool}{true:取得成功, false:取得失敗}</returns>
        internal bool GetLineStyleType(string strChartName, string strLineName, out SeriesStyleType styleType)
        {
            m_objLog.WriteLog("Name:" + strChartName + ", LineName:" + strLineName);

            // 檢查傳入之名稱對應的技線圖是否存在
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // 呼叫技線圖內部取得樣式類型
                m_mapTechnicalCharts[strChartName].GetLineStyleType(strLineName, out styleType);

                // 回傳成功
                return true;
            }

            // 回傳 false，代表失敗
            m_objLog.WriteLog("the chart doesn't exist");

            //  Style type default to default.
            styleType = SeriesStyleType.Default;
            return false;
        }

        /// <summary>
        /// Set technical chart line style type.
        /// </summary>
        /// <param name="strChartName">技線圖名稱</param>
        /// <param name="strLineName">線條名稱</param>
        /// <param name="styleType">樣式類型</param>
        internal void SetLineStyleType(string strChartName, string strLineName, SeriesStyleType styleType)
        {
            m_objLog.WriteLog("Name:" + strChartName + ", LineName:" + strLineName);

            // 檢查傳入之名稱對應的技線圖是否存在
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // 呼叫技線圖內部設定樣式類型
                m_mapTechnicalCharts[strChartName].SetLineStyleType(strLineName, styleType);
            }
        }

        /// <summary>
        /// UI initial done.
        /// </summary>
        /// <param name="sender"> Sender object.</param>
        /// <param name="e"> Event arguments.</param>
        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            // Check sender.
            if (m_objChartList.ActualHeight > 0 || m_objChartList.ActualWidth > 0)
            {
                // Move event handler.
                m_objChartList.LayoutUpdated -= OnLayoutUpdated;

                // Adjust the height of each source.
                FitAllChart();

                // Update flag.
                m_objModel.IsChartInitialized = true;
                // Raised only once. The handler was detached above on the first layout with a
                // non-zero size, so FitAllChart also split a real height.
                ChartInitialized?.Invoke();
            }
        }

        /// <summary>
        /// On size changed.
        /// </summary>
        /// <param name="sender"> Sender object.</param>
        /// <param name="e">Size change event arguments.</param>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Init height.
                if (m_objChartList.ActualHeight > m_dLastChartHeight)
                {
                    // Growing: every chart except the first is scaled by the ratio of new to old
                    // list height, so 400 px to 600 px multiplies by 1.5. The first chart's height
                    // is not touched here.
                    var dChange = m_objChartList.ActualHeight / m_dLastChartHeight;

                    // Lock chart list.
                    lock (m_objLock_TechnicalCharts)
                    {
                        for (var iIndex = 1; iIndex < TechnicalCharts.Count; iIndex++)
                        {
                            TechnicalCharts[iIndex].Height *= dChange;
                        }
                    }
                }
                else
                {
                    // Shrinking or unchanged: 600 px to 400 px gives a ratio of 1.5, and heights
                    // are divided by it.
                    var dChange = m_dLastChartHeight / m_objChartList.ActualHeight;
                    // Lock chart list.
                    lock (m_objLock_TechnicalCharts)
                    {
                        for (var iIndex = 1; iIndex < TechnicalCharts.Count; iIndex++)
                        {
                            TechnicalCharts[iIndex].Height /= dChange;
                        }
                    }
                }
                // Keep the current height as the base for the next ratio.
                m_dLastChartHeight = m_objChartList.ActualHeight;
            }
            catch (Exception ex)
            {
                m_objLog.WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Adjust the height of each source.
        /// </summary>
        private void FitAllChart()
        {
            // This rebuild is how AddChart, DeleteChart, ChangePosition and SetChartVisible take
            // effect on screen: TechnicalCharts is cleared and refilled from m_mapTechnicalCharts.
            try
            {
                // Get height.
                var dListHeight = m_objChartList.ActualHeight;

                // Avoid TechnicalCharts has changed when a for loop is in progress.
                lock (m_objLock_TechnicalCharts)
                {
                    // Clear.
                    TechnicalCharts.Clear();

                    // Add chart in order.
                    foreach (var tChart in m_arrChartOrder.Select(strName => m_mapTechnicalCharts[strName]))
                    {
                        // Only visible charts enter the displayed list, in the display order;
                        // hidden charts stay in the map.
                        if (tChart.IsVisible)
                        {
                            // Add user control.
                            TechnicalCharts.Add(tChart);

                            // Clean x visible of others.
                            tChart.IsShowXAxis = false;
                        }
                    }

                    // Adjust the height of each source.
                    for (var iIndex = 0; iIndex < TechnicalCharts.Count; iIndex++)
                    {
                        // Update height and instance.
                        TechnicalCharts[iIndex].Height = dListHeight / TechnicalCharts.Count;
                        // Each chart gets an equal share of the list height, so 600 px over 3
                        // charts gives 200 px each. Every chart shares the first chart's
                        // MapBlankData table.
                        TechnicalCharts[iIndex].MapBlankData = TechnicalCharts[0].MapBlankData;
                    }

                    // Update x visible alone.
                    if (TechnicalCharts.Count != 0)
                    {
                        // Only the bottom chart shows the shared X axis.
                        TechnicalCharts[TechnicalCharts.Count - 1].IsShowXAxis = true;
                    }
                }
            }
            catch (Exception e)
            {
                m_objLog.WriteLog(string.Format("{0}", e), true);
            }
        }

        /// <summary>
        /// On chart scrolling
        /// </summary>
        private void Chart_OnScrolling()
        {
            // Set flag.
            m_bIsMouseScrolling = true;
        }

        /// <summary>
        /// On chart scrolled.
        /// </summary>
        private void Chart_OnScrolled()
        {
            // Set flag.
            m_bIsMouseScrolling = false;

            // Process insufficient data for load more data.
            ProcessInsufficientData();
        }

        /// <summary>
        /// Call event about refresh chart.
        /// </summary>
        private void OnRefreshChartData()
        {
            try
            {
                // The button stays disabled for one second after each click, so RefreshClick fires
                // at most once per second from the button.
                m_objLog.WriteLog("");

                // Disable button.
                refreshButton.IsEnabled = false;

                // Call event to refrest chart.
                RefreshClick?.Invoke();

                // Create timer.
                var timer = new DispatcherTimer();

                // Set times tick event.
                timer.Tick += (s, e) =>
                {
                    // Stop timer.
                    timer.Stop();

                    // Release button.
                    refreshButton.IsEnabled = true;
                    return;
                };

                // Set timer interval to 1 second.
                timer.Interval = TimeSpan.FromSeconds(1);

                // Start timer.
                timer.Start();
            }
            catch (Exception e)
            {
                m_objLog.WriteLog(string.Format("{0}", e), true);
            }
        }

        /// <summary>
        /// Event about mouse move in chart.
        /// </summary>
        private void OnChartMouseMove()
        {
            // Chart mouse move on loop.
            foreach (var chart in m_mapTechnicalCharts.Values)
            {
                // Forwarded to every chart in the map, hidden ones included.
                chart.OnChartMouseMove();
            }
        }

        /// <summary>
        /// Event about mouse leave in chart.
        /// </summary>
        private void OnChartMouseLeave()
        {
            // Chart mouse leave on loop.
            foreach (var chart in m_mapTechnicalCharts.Values)
            {
                chart.OnChartMouseLeave();
            }
        }

        /// <summary>
        /// Event about mouse down in chart.
        /// </summary>
        private void OnChartMouseDown()
        {
            // Update flag.
            m_bIsMouseDown = true;
        }

        /// <summary>
        /// Event about mouse up in chart.
        /// </summary>
        private void OnChartMouseUp()
        {
            // Update flag.
            m_bIsMouseDown = false;

            // Process insufficient data for load more data.
            ProcessInsufficientData();
        }

        /// <summary>
        /// Check whether you need to resend the request to the server to obtain the requested range of data.
        /// </summary>
        internal void ProcessInsufficientData()
        {
            try
            {
                // Check whether need to fetch data
                var bIsLoading = CheckIsLoading();

                // fetch data.
                if (bIsLoading != m_objModel.IsLoading)
                {
                    // Backup mode and change chart axis label to price.
                    if (bIsLoading)
                    {
                        // Entering the loading state: in mode None each chart caches its own
                        // Y-axis mode. Otherwise the view's mode is saved in m_chartModeBak and
                        // switched to None while data loads. This block runs only on a change of
                        // the loading flag, so repeated calls while loading never overwrite the
                        // backup.
                        if (Mode == ChartMode.None)
                        {
                            // Backup all chart.
                            lock (m_objLock_TechnicalCharts)
                            {
                                foreach (var tChart in TechnicalCharts)
                                {
                                    tChart.CacheYAxisMode();
                                }
                            }
                        }
                        else
                        {
                            m_chartModeBak = Mode;
                            Mode = ChartMode.None;
                        }
                    }
                    else
                    {
                        // Leaving the loading state: realign the time axes, then undo whichever
                        // backup was taken. A backup value of None means the per-chart cache was
                        // used.
                        FitChartTime();
                        if (m_chartModeBak == ChartMode.None)
                        {
                            // Restore all chart.
                            lock (m_objLock_TechnicalCharts)
                            {
                                foreach (var tChart in TechnicalCharts)
                                {
                                    tChart.RestoreYAxisMode();
                                }
                            }
                        }
                        else
                        {
                            Mode = m_chartModeBak;
                            // Reset the backup so the next loading cycle can tell the two cases
                            // apart again.
                            m_chartModeBak = ChartMode.None;
                        }
                    }

                    // Pass value
                    m_objModel.IsLoading = bIsLoading;

                    // Call event.
                    LoadingBarChanged?.Invoke();
                }

                // Call lind update.
                if (!IsLoading)
                {
                    // Lines are redrawn only once no chart is waiting for data.
                    UpdateLine(IsFixedDays);
                }
            }
            catch (Exception e)
            {
                m_objLog.WriteLog(string.Format("{0}", e), true);
            }
        }

        /// <summary>
        /// Check need to fetch data.
        /// </summary>
        /// <returns> True : need. False : Not necessary.</returns>
        private bool CheckIsLoading()
        {
            var start = 0;

            // Check fix days mode.
            if (IsFixedDays)
            {
                // Get min of last visible range.
                if (VisibleRangeLimit != null)
                {
                    // In fixed-days mode, look one slot before the limit's left edge, clamped at
                    // 0; for example, a limit of 50..300 gives 49. A null limit gives 0.
                    start = VisibleRangeLimit.Min - 1;
                }
                start = start < 0 ? 0 : start;
            }
            // Check fix display length mode.
            else
            {
                // Other modes check from the visible left edge.
                start = m_objModel.VisibleRange.Min;
            }

            // Fetch model data.
            var bResult = false;
            foreach (var tChart in m_mapTechnicalCharts.Values)
            {
                // Every chart is asked, even after one already reports loading, so each chart can
                // issue its own request.
                tChart.ProcessInsufficientData(start);
                if (tChart.IsLoading)
                {
                    // Update flag.
                    bResult = true;
                }
            }

            // End of method
            return bResult;
        }

        /// <summary>
        /// Adjust the time axis of chart.
        /// </summary>
        internal void FitChartTime()
        {
            try
            {
                // Find target time.
                SortedSet<DateTime> objBasisTickModel = null;
                var iMaxDataCount = 0;
                foreach (var tChart in m_mapTechnicalCharts.Values)
                {
                    tChart.GetMaxLineTime(out SortedSet<DateTime> objTimes, out int iDataCount);
                    // The basis is the time list of the chart reporting the most data. When every
                    // chart reports a count of 0, no basis is chosen and no chart is refit, but
                    // annotations are still updated.
                    if (objBasisTickModel == null || objTimes != null)
                    {
                        if (iMaxDataCount < iDataCount)
                        {
                            objBasisTickModel = objTimes;
                            iMaxDataCount = iDataCount;
                        }
                    }
                }

                // Check empty.
                if (objBasisTickModel != null)
                {
                    // Fit time.
                    foreach (var tChart in m_mapTechnicalCharts.Values)
                    {
                        tChart.FitChartTime(objBasisTickModel);
                    }
                }

                //  Relocation.
                UpdateAnnotations();
            }
            catch (Exception e)
            {
                m_objLog.WriteLog(string.Format("{0}", e), true);
            }
        }

        /// <summary>
        /// on chart controller changed.
        /// </summary>
        /// <param name="obj">Target object</param>
        /// <param name="objArgs">Chart controller args</param>
        private static void OnChartControllerChanged(DependencyObject obj, DependencyPropertyChangedEventArgs objArgs)
        {
            // Update value.
            var objView = obj as TimelineChartView;
            if (objArgs.NewValue != null)
            {
                // Assigning the same value again does not re-enter this callback. Its purpose is
                // to link the controller back to this view; a null value leaves the old
                // controller's link in place.
                objView.ChartController = objArgs.NewValue as TimelineChartController;
                objView.ChartController.ParentView = objView;
            }
        }

        /// <summary>
        /// On interval changed.
        /// </summary>
        /// <param name="iInterval"> The new interval.</param>
        /// <param name="enumIntervalType"> The new type.</param>
        private void OnIntervalChanged(int iInterval, IntervalType enumIntervalType)
        {
            // Do not execute when parameter is equal to current one.
            if (Interval == iInterval && IntervalType == enumIntervalType)
            {
                // Repeating the current selection does nothing. OnFixedDaysClick ends by setting
                // Interval to 0, so picking 1 minute right after still passes this check.
                return;
            }

            // Set.
            IntervalType = enumIntervalType;
            // IntervalType is set first; its setter rebuilds the time-amount buttons from
            // DaysForMin or DaysForSec.
            Interval = iInterval;

            // When chart in fixdays mode, the chart need to exit the mode, then update time amoun button.
            if (IsFixedDays)
            {
                // Clear all series filled times.
                ClearAllChartFilledTimes();

                // Clear VisibleRangeLimit.
                VisibleRangeLimit = null;

                // Initial button.
                UpdateTimeAmountButton();
                // Showing the time-amount buttons is what makes IsFixedDays false again.
                IsShowTimeAmountButtons = true;
                FixedDays = 0;

                // Update time amount button.
                UpdateLine(false);
                UpdateAnnotations();

                // Check interval.
                if (enumIntervalType == IntervalType.Minute && iInterval == 1)
                {
                    // At 1 minute the series already match the fixed-days interval, so
                    // UpdateChartInterval is skipped. The view only jumps to the latest data when
                    // its left edge lies past the data.
                    int iMaxSeriesCount = GetMaxSeriesCount();
                    if (VisibleRange.Min > iMaxSeriesCount)
                    {
                        // Show last point.
                        ShowLastPoint();
                    }
                    return;
                }
            }

            // Update chart interval.
            UpdateChartInterval();

            // Update time amount , if need to.
            if (CurrentTimeAmount != 0)
            {
                // Re-apply the selected day range, because its start index depends on the
                // interval.
                OnTimeAmountClick(CurrentTimeAmount);
            }
            else
            {
                // Fetch data.
                ProcessInsufficientData();
            }

            // Adjust the time axis.
            FitChartTime();
        }

        /// <summary>
        /// Update the intercal of chart.
        /// </summary>
        private void UpdateChartInterval()
        {
            try
            {
                // Target chart.
                TechnicalChartViewModel objFirstTChart;
                lock (m_objLock_TechnicalCharts)
                {
                    objFirstTChart = TechnicalCharts.FirstOrDefault();
                }

                // Check empty.
                if (objFirstTChart == null)
                {
                    return;
                }

                // Temp.
                var iStartDataCount = 0;
                var iEndDataCount = 0;
                // Capture the range before SetDisplayInterval runs, because the new interval
                // renumbers every slot.
                var objVisibleRange = VisibleRange;
                var bIsCorrect = false;

                // Debug.
                m_objLog.WriteLog(string.Format("Interval:{0}, IntervalType:{1}", Interval, IntervalType));

                // Get target time count at current interval.
                iStartDataCount = iEndDataCount = 0;
                if (objFirstTChart == null)
                {
                    // Debug
                    m_objLog.WriteLog("cannot find the chart");
                    return;
                }
                // Time list of the first displayed chart at the old interval; it maps the current
                // visible indexes back to times.
                objFirstTChart.GetMaxLineTime(out SortedSet<DateTime> objTimesBak, out int iCountBak);

                // Update chart and get data time count.
                foreach (var objTChart in m_mapTechnicalCharts.Values)
                {
                    // TechnicalCharts holds only visible charts, so the first chart read below is
                    // always switched synchronously here. Hidden charts switch on a background
                    // task and may still be converting when this method returns.
                    if (objTChart.IsVisible)
                    {
                        objTChart.SetDisplayInterval(Interval, IntervalType);
                    }
                    else
                    {
                        Task.Run(()=> 
                        {
                            objTChart.SetDisplayInterval(Interval, IntervalType);
                        });
                    }
                }
                // The same chart after the switch; the visible range is carried over by matching
                // times between the two lists.
                objFirstTChart.GetMaxLineTime(out SortedSet<DateTime> objTimesNew, out int iCountNew);

                // Right attempt?
                if (objTimesBak == null)
                {
                    // Debug
                    m_objLog.WriteLog(string.Format("Invaild MaxTimeBakCount:{0}, MaxTimeNew:{1}", objTimesBak?.Count, objTimesNew?.Count));
                    return;
                }

                // Get start data count of new interval.
                if (objVisibleRange.Min < objTimesBak.Count)
                {
                    // Binary search for the first slot in the new time list that is at or after
                    // the time at the old left edge. bIsCorrect becomes true only on an exact time
                    // match; without one, the code below falls back to ShowLastPoint. Each
                    // ElementAt on a SortedSet walks the set from its start, so every probe costs
                    // up to Count steps.
                    var iLeft = 0;
                    var iRight = objTimesNew.Count - 1;
                    var iMid = 0;
                    var objDateTime = objTimesBak.ElementAt(objVisibleRange.Min);
                    while (iLeft <= iRight)
                    {
                        iMid = (iLeft + iRight) / 2;
                        if (objTimesNew.ElementAt(iMid) >= objDateTime)
                        {
                            iStartDataCount = iMid;
                            iRight = iMid - 1;
                            if (objTimesNew.ElementAt(iMid) == objDateTime)
                            {
                                bIsCorrect = true;
                                break;
                            }
                        }
                        else if (objTimesNew.ElementAt(iMid) < objDateTime)
                        {
                            iLeft = iMid + 1;
                        }
                    }
                }

                // Get end data count of new interval.
                if (objVisibleRange.Max < objTimesBak.Count)
                {
                    // Pre find.
                    var iDivisible = objTimesNew.Count / 1000;
                    var objDateTime = objTimesBak.ElementAt(objVisibleRange.Max);
                    if (iDivisible != 0)
                    {
                        var iIndex = objTimesNew.Count - 1;
                        while (iIndex >= 0)
                        {
                            if (objTimesNew.ElementAt(iIndex) <= objDateTime)
                            {
                                break;
                            }
                            iIndex = iIndex - iDivisible;
                            iEndDataCount = iIndex;
                        }
                    }
                    else
                    {
                        iDivisible = objTimesNew.Count - 1;
                    }

                    // After find.
                    iEndDataCount += iDivisible;
                    if (iEndDataCount >= objTimesNew.Count)
                    {
                        iEndDataCount = objTimesNew.Count - 1;
                    }
                    for (var iIndex = iEndDataCount; iIndex >= 0; iIndex--)
                    {
                        // Get right data count.
                        if (objTimesNew.ElementAt(iIndex) <= objDateTime)
                        {
                            iEndDataCount = iIndex;
                            break;
                        }
                    }
                }
                else
                {
                    // Get right data count.
                    iEndDataCount = objTimesNew.Count;

                    // Increase some space.
                    var iSpace = iEndDataCount - iStartDataCount;
                    iEndDataCount = iEndDataCount + Convert.ToInt32(iSpace * 0.2);
                }

                // Check and update visible range.
                if (iStartDataCount == 0 || iEndDataCount == 0 || !bIsCorrect)
                {
                    // Show go to last point.
                    m_objLog.WriteLog("show to last point");
                    // A start or end of 0, or no exact time match, means the old range could not
                    // be mapped onto the new interval, so the view jumps to the latest data
                    // instead.
                    ShowLastPoint();
                    return;
                }
                else
                {
                    // Debug
                    m_objLog.WriteLog(string.Format("MaxTimeBakCount:{0}, MaxTimeNew:{1}, iStart:{2}, iEnd:{3}", objTimesBak.Count, objTimesNew.Count, iStartDataCount, iEndDataCount));

                    // Update visible range.
                    UpdateVisibleRange(iStartDataCount, iEndDataCount);
                }
            }
            catch (Exception e)
            {
                m_objLog.WriteLog(string.Format("{0}", e), true);
            }
        }

        /// <summary>
        /// Show last point of chart.
        /// </summary>
        internal void ShowLastPoint()
        {
            try
            {
                // Debug.
                m_objLog.WriteLog("");

                // Target chart.
                TechnicalChartViewModel objFirstTChart;
                lock (m_objLock_TechnicalCharts)
                {
                    objFirstTChart = TechnicalCharts.FirstOrDefault();
                }

                // Check empty.
                if (objFirstTChart == null)
                {
                    return;
                }

                // Resume go to last point button.
                IsShowGoToLastPoint = false;

                // Fix days mode.
                if (IsFixedDays)
                {
                    var iStartIndex = objFirstTChart.GetStartIndexByDays(FixedDays);
                    var iEndIndex = GetMaxSeriesCount() - 1;

                    // Process insufficient data.
                    var iMin = iStartIndex;
                    var iMax = iEndIndex;
                    m_objLog.WriteLog(string.Format("min:{0}, max:{1}", iMin, iMax));

                    // Special handling.
                    if (iMin >= iMax)
                    {
                        // Don't call go to last point, then restore visible range.
                        iStartIndex = VisibleRange.Min;
                    }

                    // Set visible range limit.
                    VisibleRangeLimit = new IndexRange(iStartIndex, iEndIndex);

                    // Adjust visible range with full range.
                    UpdateVisibleRange(iMin, iMax);

                    // Adjust the time axis.
                    FitChartTime();
                    return;
                }

                // Calc Adjust the time axis.
                FitChartTime();

                // Get chart data count.
                var iDataCount = GetMaxSeriesCount();

                // Calc show point count.
                int iStart, iEnd;
                double dEnd = m_objChartList.ActualWidth;
                if (CurrentTimeAmount != 0)
                {
                    // Convert time to start count.
                    iStart = objFirstTChart.GetStartIndexByDays(CurrentTimeAmount);
                }
                else
                {
                    // Convert size to start count.
                    dEnd /= 3;
                    iStart = iDataCount - (int)dEnd;
                    if (iStart < 0)
                    {
                        iStart = 0;
                    }
                }
                var iSpace = iDataCount - iStart;

                // Increase some space.
                iEnd = iDataCount + Convert.ToInt32(iSpace * 0.2);

                // Process insufficient data.
                m_objLog.WriteLog(string.Format("min:{0}, max:{1}", iStart, iEnd));

                // Update visible range with increased space for last space.
                if (iStart < iEnd)
                {
                    m_objModel.VisibleRange = new IndexRange(iStart, iEnd);
                }

                // RaisePropertyChanged
                RaisePropertyChanged("VisibleRange");

                // Process insufficient data.
                ProcessInsufficientData();
            }
            catch (Exception e)
            {
                m_objLog.WriteLog(string.Format("{0}", e), true);
            }
        }

        /// <summary>
        /// Update visible range with range calculated.
        /// </summary>
        /// <param name="iMin"> Source min.</param>
        /// <param name="iMax"> Source max.</param>
        private void UpdateVisibleRange(int iMin, int iMax)
        {
            // Check parameters.
            if (iMin >= iMax)
            {
                // Do nothing.
                return;
            }

            // Dispatcher main thread action.
            Dispatcher.Invoke(() => 
            {
                // Runs synchronously on the UI thread through the VisibleRange setter, so the
                // clamps in OnVisibleRange and AdjustSciChartVisibleRange still apply. Empty or
                // inverted ranges were already dropped above.
                VisibleRange = new IndexRange(iMin, iMax);
            });
        }

        /// <summary>
        /// On visible range changed event.
        /// </summary>
        /// <param name="iMin"> Proposed min.</param>
        /// <param name="iMax"> Proposed max.</param>
        private void OnVisibleRange(int iMin, int iMax)
        {
            // Check mouse move down or scrolling.
            if (m_bIsMouseDown || m_bIsMouseScrolling)
            {
                // Backup range and change to time amount 0 mode.
                if (CurrentTimeAmount != 0)
                {
                    // A drag or wheel scroll leaves time-amount mode, so the hand-picked range is
                    // no longer tied to a day-range button. OnTimeAmountClick(0) also clears
                    // m_bIsMouseDown.
                    OnTimeAmountClick(0);
                }
            }

            // Somehow fail.
            if (iMin < 0)
            {
                iMin = 0;
            }
            if (iMax < 0)
            {
                iMax = 0;
            }
            if (iMax < iMin)
            {
                // For an inverted range, max becomes 120% of min, so 50 gives 60. With min 0, max
                // stays 0, and AdjustSciChartVisibleRange widens it to 0..30.
                iMax = (int)(iMin * 1.2);
            }

            // Adjust the visible range with max range.
            AdjustSciChartVisibleRange(iMin, iMax);
        }

        /// <summary>
        /// Adjust the visible range with max range.
        /// </summary>
        /// <param name="iNewMin"> Proposed min.</param>
        /// <param name="iNewMax"> Proposed max.</param>
        private void AdjustSciChartVisibleRange(int iNewMin, int iNewMax)
        {
            // Add try catch throw exception.
            try
            {
                // Compare with minimum visible range.
                if (iNewMax - iNewMin < m_iMinVisibleRange)
                {
                    // Enforce a width of at least 30 slots. Ranges that start at 0 or end at or
                    // below 30 snap to 0..30; other ranges widen to the right, so 100..110 becomes
                    // 100..130.
                    if (iNewMin == 0 || iNewMax <= m_iMinVisibleRange)
                    {
                        iNewMin = 0;
                        iNewMax = m_iMinVisibleRange;
                    }
                    else
                    {
                        iNewMax = iNewMin + m_iMinVisibleRange;
                    }
                }

                // Compare with source count.
                var iMaxSeriesCount = GetMaxSeriesCount();
                var iSpace = iNewMax - iNewMin;
                // Cap the right edge at the series count plus 20% of the width. With 120 slots,
                // 100..130 is capped at 120 + 6 = 126.
                var iMaxMax = iMaxSeriesCount + Convert.ToInt32(iSpace * 0.2);
                if (iNewMax > iMaxMax)
                {
                    iNewMax = iMaxMax;
                }

                // Check result.
                if (iNewMin >= iNewMax)
                {
                    // If the cap pushed max to or below min, the view lay entirely past the data,
                    // so show the last 30 slots instead. For example, 200..230 with 120 slots
                    // becomes 90..126. Min is clamped to 0 when there are fewer than 30 slots.
                    iNewMax = iMaxSeriesCount + Convert.ToInt32(m_iMinVisibleRange * 0.2);
                    iNewMin = iMaxSeriesCount - m_iMinVisibleRange;
                    if (iNewMin < 0)
                    {
                        iNewMin = 0;
                    }
                }

                // Update visible range.
                m_objModel.VisibleRange = new IndexRange(iNewMin, iNewMax);

                // Compare with max range.
                IsShowGoToLastPoint = m_objModel.VisibleRange.Max < iMaxSeriesCount - 1;

                // Update line.
                UpdateLine(IsFixedDays);

                // Relocation.
                if (Mode == ChartMode.None && YAxisDisplayType == YAxisDisplayType.PriceAndPercentage)
                {
                    // Series display values are refreshed on every range change only when mode is
                    // None and the display type is price-and-percentage.
                    UpdateAnnotations();
                }
            }
            catch (Exception e)
            {
                m_objLog.WriteLog(string.Format("{0}", e), true);
            }
        }

        /// <summary>
        /// Get max series count.
        /// </summary>
        /// <returns> Series count.</returns>
        private int GetMaxSeriesCount()
        {
            // The largest slot count among displayed charts; hidden charts are not counted, and no
            // charts gives 0.
            var iCount = 0;
            lock (m_objLock_TechnicalCharts)
            {
                foreach (var tChart in TechnicalCharts)
                {
                    var iChartCount = tChart.GetMaxSeriesCount();
                    if (iChartCount > iCount)
                    {
                        iCount = iChartCount;
                    }
                }
            }

            // End of method
            return iCount;
        }

        /// <summary>
        /// Set technical chart mode.
        /// </summary>
        /// <param name="enumMode">Technical chart mode</param>
        internal void SetMode(ChartMode enumMode)
        {
            // Update mode
            OnModeChanged(enumMode);
        }

        /// <summary>
        /// On mode changed.
        /// </summary>
        /// <param name="enumMode"> New mode.</param>
        private void OnModeChanged(ChartMode enumMode)
        {
            // Unlike the Mode setter, there is no equality check here, so SetMode always pushes
            // the mode to every chart.
            m_objLog.WriteLog(string.Format("Mode:{0}", enumMode));

            // Set chart mode.
            m_objModel.Mode = enumMode;

            RaisePropertyChanged("Mode");
            try
            {
                // Set each chart mode.
                lock (m_objLock_TechnicalCharts)
                {
                    foreach (var tChart in TechnicalCharts)
                    {
                        tChart.SetMode(enumMode);
                    }
                }

                // Update line.
                UpdateLine(IsFixedDays);
                UpdateAnnotations();
            }
            catch (Exception e)
            {
                m_objLog.WriteLog(string.Format("{0}", e), true);
            }
        }

        /// <summary>
        /// Update line in the visble range.
        /// </summary>
        /// <param name="bIsFixedDaysMode"> Whether is fixed days mode.</param>
        internal void UpdateLine(bool bIsFixedDaysMode)
        {
            try
            {
                var iStart = m_objModel.VisibleRange.Min;
                var iEnd = m_objModel.VisibleRange.Max;

                // Update start and end point of fix days mode.
                if (bIsFixedDaysMode && VisibleRangeLimit != null)
                {
                    // In fixed-days mode, lines are drawn from the limit's left edge rather than
                    // the visible one.
                    iStart = VisibleRangeLimit.Min;
                }

                // Update each line.
                lock (m_objLock_TechnicalCharts)
                {
                    foreach (var tChart in TechnicalCharts)
                    {
                        // Avoid folded chart.
                        if (tChart.IsVisible)
                        {
                            tChart.UpdateLine(iStart, iEnd, bIsFixedDaysMode);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_objLog.WriteLog(string.Format("{0}", e), true);
            }
        }

        /// <summary>
        /// Update line in the visble range.
        /// </summary>
        /// <param name="target">Target chart.</param>
        internal void UpdateLineByTargetChart(TechnicalChartViewModel target)
        {
            try
            {
                var iStart = m_objModel.VisibleRange.Min;
                var iEnd = m_objModel.VisibleRange.Max;

                // Update start and end point of fix days mode.
                if (IsFixedDays && VisibleRangeLimit != null)
                {
                    iStart = VisibleRangeLimit.Min;
                }

                // Update each line.
                lock (m_objLock_TechnicalCharts)
                {
                    foreach (var tChart in TechnicalCharts)
                    {
                        // Find target chart.
                        if (target == tChart)
                        {
                            // Only the target is redrawn, and only if it is in the displayed list.
                            tChart.UpdateLine(iStart, iEnd, IsFixedDays);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_objLog.WriteLog(string.Format("{0}", e), true);
            }
        }

        /// <summary>
        /// Reset mode combobox.
        /// </summary>
        internal void ResetChartMode()
        {
            // Only the view's own mode is reset; the charts keep the mode they were last given.
            m_objModel.Mode = ChartMode.None;
            RaisePropertyChanged("Mode");
        }

        /// <summary>
        /// Update the display value of the series in the chart in the visible range.
        /// </summary>
        private void UpdateAnnotations()
        {
            try
            {
                // Update series of each chart.
                lock (m_objLock_TechnicalCharts)
                {
                    foreach (var tChart in TechnicalCharts)
                    {
                        if (tChart.IsVisible)
                        {
                            tChart.UpdateAllSeriesDisplayValue();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_objLog.WriteLog(string.Format("{0}", e), true);
            }
        }

        /// <summary>
        /// Update amount of time button.
        /// </summary>
        private void UpdateTimeAmountButton()
        {
            // The button list is only changed on the UI thread. Buttons are rebuilt unchecked, so
            // any earlier check is lost until the next click. A null day list leaves the old
            // buttons in place.
            Dispatcher.Invoke(() =>
            {
                try
                {
                    // Convert source.
                    List<int> arrSetting;
                    if (IntervalType == IntervalType.Minute)
                    {
                        // Minute intervals use DaysForMin; every other interval type uses
                        // DaysForSec.
                        arrSetting = m_objSetting.DaysForMin;
                    }
                    else
                    {
                        arrSetting = m_objSetting.DaysForSec;
                    }

                    // Check empty.
                    if (arrSetting == null)
                    {
                        return;
                    }

                    // Avoid other threads to update chart resource.
                    TimeAmountList.Clear();

                    // Create default button.
                    for (var iIndex = 0; iIndex < arrSetting.Count; iIndex++)
                    {
                        // Create source.
                        var objTimeAmount = new TimeAmountViewModel();
                        objTimeAmount.Amount = arrSetting[iIndex];
                        objTimeAmount.IsChecked = false;
                        objTimeAmount.ClickCommand = m_objTimeAmountClickCommand;

                        // Add.
                        TimeAmountList.Add(objTimeAmount);
                    }
                }
                catch (Exception e)
                {
                    m_objLog.WriteLog(string.Format("{0}", e), true);
                }
            });
        }

        /// <summary>
        /// Set amount of time.
        /// </summary>
        /// <param name="iAmount"> Amount.</param>
        internal void SetTimeAmount(int iAmount)
        {
            // Update value.
            OnTimeAmountClick(iAmount);
        }

        /// <summary>
        /// On time amount click.
        /// </summary>
        /// <param name="iAmount">Amount.</param>
        private void OnTimeAmountClick(int iAmount)
        {
            try
            {
                m_objLog.WriteLog(string.Format("Amount:{0}", iAmount));

                // Target chart.
                TechnicalChartViewModel objFirstTChart;
                lock (m_objLock_TechnicalCharts)
                {
                    objFirstTChart = TechnicalCharts.FirstOrDefault();
                }

                // Check empty.
                if (objFirstTChart == null)
                {
                    // Debug
                    m_objLog.WriteLog("cannot find the chart");
                    return;
                }

                // Update button.
                for (var iIndex = 0; iIndex < TimeAmountList.Count; iIndex++)
                {
                    // Only the button whose amount matches is checked; amount 0 unchecks all of
                    // them.
                    TimeAmountList[iIndex].IsChecked = TimeAmountList[iIndex].Amount == iAmount;
                }
                // Record the amount, then clear the mouse-down flag. Otherwise the range change
                // below would be read as a drag by OnVisibleRange, which would call this method
                // again with 0.
                CurrentTimeAmount = iAmount;

                // Unravel zoom to none mode.
                m_bIsMouseDown = false;

                // Amount 0 leaves the range as it is and only checks for missing data.
                if (iAmount != 0)
                {
                    // Convert time to start count.
                    var iMaxSeriesCount = GetMaxSeriesCount();
                    var iStart = objFirstTChart.GetStartIndexByDays(iAmount);

                    // Increase some space.
                    var iSpace = iMaxSeriesCount - iStart;
                    // For example, 400 slots with a start of 100 give a shown width of 300 and an
                    // end of 400 + 60 = 460.
                    var iEnd = iMaxSeriesCount + Convert.ToInt32(iSpace * 0.2);

                    // Process insufficient data.
                    UpdateVisibleRange(iStart, iEnd);
                }

                // Process insufficient data.
                ProcessInsufficientData();
            }
            catch (Exception e)
            {
                m_objLog.WriteLog(string.Format("{0}", e), true);
            }
        }

        /// <summary>
        /// Go to last point of chart.
        /// </summary>
        private void GoToLastPoint()
        {
            try
            {
                m_objLog.WriteLog("");

                // Exit time amount mode.
                OnTimeAmountClick(0);

                // Show last point.
                ShowLastPoint();
            }
            catch (Exception e)
            {
                m_objLog.WriteLog(string.Format("{0}", e), true);
            }
        }

        /// <summary>
        /// 回補完成
        /// </summary>
        /// <param name="strChartName">技線圖名稱</param>
        /// <param name="strLineName">線條名稱</param>
        /// <param name="enumIntervalType">回補完成資料的時間增量類型</param>
        /// <returns>是否設定成功</returns>
        internal bool RestoreComplete(string strChartName, string strLineName, IntervalType enumIntervalType)
        {
            m_objLog.WriteLog(string.Format("Name:{0}, LineName:{1}, IntervalType:{2}", strChartName, strLineName, enumIntervalType));

            // 檢查傳入之名稱對應的技線圖是否存在
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // 通知技線圖裡的線條回補完成
                m_mapTechnicalCharts[strChartName].RestoreComplete(strLineName, enumIntervalType);

                // 補實際缺少的資料
                ProcessInsufficientData();

                return true;
            }

            // 回傳 false，代表失敗
            m_objLog.WriteLog("the chart doesn't exist");
            return false;
        }

        /// <summary>
        /// 刪除線條
        /// </summary>
        /// <param name="strChartName">技線圖名稱</param>
        /// <param name="strLineName">線條名稱</param>
        internal bool DeleteLine(string strChartName, string strLineName)
        {
            m_objLog.WriteLog("ChartName:" + strChartName + ", LineName:" + strLineName);

            // 檢查傳入之名稱對應的技線圖是否存在
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // 呼叫技線圖內部清除指定之線條
                m_mapTechnicalCharts[strChartName].DeleteLine(strLineName);

                // 回傳成功
                return true;
            }

            // 回傳失敗
            m_objLog.WriteLog("the chart doesn't exist");
            return false;
        }

        /// <summary>
        /// 變更線條位置
        /// </summary>
        /// <param name="strChartName">技線圖名稱</param>
        /// <param name="strLineName">線條名稱</param>
        /// <param name="iIndex">要變更的位置</param>
        /// <returns>是否變更成功</returns>
        internal bool ChangeLineIndex(string strChartName, string strLineName, int iIndex)
        {
            m_objLog.WriteLog("ChartName:" + strChartName + ", LineName:" + strLineName);

            // 檢查傳入之名稱對應的技線圖是否存在
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // 呼叫技線圖內部指定之線條的位置
                m_mapTechnicalCharts[strChartName].ChangeLineIndex(strLineName, iIndex);

                // 回傳成功
                return true;
            }

            // 回傳失敗
            m_objLog.WriteLog("the chart doesn't exist");
            return false;
        }

        /// <summary>
        /// 取得最後的值
        /// </summary>
        /// <param name="strChartName">技線圖名稱</param>
        /// <param name="strLineName">線條名稱</param>
        /// <returns>最後的值</returns>
        internal object GetLastValue(string strChartName, string strLineName)
        {
            m_objLog.WriteLog("ChartName:" + strChartName + ", LineName:" + strLineName);

            // 檢查傳入之名稱對應的技線圖是否存在
            if (m_mapTechnicalCharts.ContainsKey(strChartName))
            {
                // 呼叫技線圖內部取得指定之線條最後的值
                return m_mapTechnicalCharts[strChartName].GetLastValue(strLineName);
            }

            // 回傳失敗
            m_objLog.WriteLog("the chart doesn't exist");
            return null;
        }

        /// <summary>
        /// 設定查價服務
        /// </summary>
        /// <param name="service">查價服務</param>
        internal void InjectQuoteService(IQuoteService service)
        {
            // If can not find the inject service.
            if (GlobalDefine.QuoteService == null)
            {
                // Inject service to global define.
                GlobalDefine.QuoteService = service;
            }
        }

        /// <summary>
        /// Set now symbol of chart.
        /// </summary>
        /// <param name="strSymbol">Symbol.</param>
        internal void SetSymbol(string strSymbol)
        {
            // The time picker needs this symbol to step back through trading days and check
            // holidays, and it refuses to open while the symbol is empty.
            m_strSymbol = strSymbol;
        }

        /// <summary>
        /// Call event of open chart setting.
        /// </summary>
        private void OnOpenChartSetting()
        {
            // Call event.
            SettingClick?.Invoke();
        }

        /// <summary>
        /// Call event of add new line.
        /// </summary>
        /// <param name="strChartName">Chart name.</param>
        private void OnRequestAddNewLine(string strChartName)
        {
            // Call external event.
            RequestAddNewLine?.Invoke(strChartName);
        }

        /// <summary>
        /// Call event of delete chart.
        /// </summary>
        /// <param name="strChartName">Chart name.</param>
        private void OnRequestDeleteChart(string strChartName)
        {
            // Call external event.
            RequestDeleteChart?.Invoke(strChartName);
        }

        /// <summary>
        /// Set chart display by fix days.
        /// </summary>
        /// <param name="iDays">Target days.</param>
        private void OnFixedDaysClick(int iDays)
        {
            m_objLog.WriteLog(string.Format("FixedDays:{0}", iDays));

            // Target chart.
            TechnicalChartViewModel objFirstTChart;
            lock (m_objLock_TechnicalCharts)
            {
                objFirstTChart = TechnicalCharts.FirstOrDefault();
            }

            // Check empty.
            if (objFirstTChart == null)
            {
                // Debug
                m_objLog.WriteLog("cannot find the chart");
                return;
            }

            // Check value.
            if (iDays == 0)
            {
                // Amount 0 is not a day range; return before anything changes, leaving the current
                // mode in place.
                return;
            }

            // Update value.
            IsShowTimeAmountButtons = false;
            // Hiding the time-amount buttons is what makes IsFixedDays true.
            FixedDays = iDays;
            CurrentTimeAmount = 0;

            // Set interval.
            IntervalType = IntervalType.Minute;
            // Fixed days always uses 1-minute bars. Both values must be set before
            // UpdateChartInterval, which reads them.
            Interval = 1;

            // Set all chart to min interval.
            UpdateChartInterval();

            // Fill blank.
            lock (m_objLock_TechnicalCharts)
            {
                foreach (var tChart in TechnicalCharts)
                {
                    tChart.FillAllSeriesTodayTradingTimes();
                }
            }

            // Get start and end index.
            var iStartIndex = objFirstTChart.GetStartIndexByDays(iDays);
            // The end is the last slot, with no empty space on the right, unlike the time-amount
            // ranges.
            var iEndIndex = GetMaxSeriesCount() - 1;

            // Process insufficient data.
            var iMin = iStartIndex;
            // When the day start is not left of the end, the limit keeps the current left edge,
            // and UpdateVisibleRange below ignores the empty range.
            var iMax = iEndIndex;
            m_objLog.WriteLog(string.Format("min:{0}, max:{1}", iMin, iMax));

            // Special handling.
            if (iMin >= iMax)
            {
                // Do not call go to last point in ProcessInsufficientData, so restore visible range.
                iStartIndex = VisibleRange.Min;
            }

            // Set visible range limit.
            VisibleRangeLimit = new IndexRange(iStartIndex, iEndIndex);

            // Adjust visible range with full range.
            UpdateVisibleRange(iMin, iMax);

            // Process insufficient data.
            ProcessInsufficientData();

            // Adjust the time axis.
            FitChartTime();

            // Reset interval.
            Interval = 0;
        }

        /// <summary>
        /// Set fixed days mode of chart.
        /// </summary>
        /// <param name="iDays">Target days.</param>
        internal void SetFixedDays(int iDays)
        {
            // Set chart display by fix days.
            OnFixedDaysClick(iDays);
        }

        /// <summary>
        /// Call even of open time picker window.
        /// </summary>
        private void OnOpenTimePickerWindow()
        {
            try
            {
                // Check quote service.
                if (GlobalDefine.QuoteService == null)
                {
                    MessageBox.Show("QuoteService is null");
                    return;
                }

                // Check symbol.
                if (string.IsNullOrEmpty(m_strSymbol))
                {
                    MessageBox.Show("Symbol is null");
                    return;
                }

                // Set timepicker enable range.
                TimePickerWindow objTimePicker = new TimePickerWindow();
                objTimePicker.Topmost = true;
                objTimePicker.Owner = Window.GetWindow(this);

                // Set day count by interval type.
                var iMaxDayThreshold = default(int);
                if (IntervalType == IntervalType.Second)
                {
                    // The picker allows 5 trading days for second bars and 30 for other bars.
                    iMaxDayThreshold = 5;
                }
                else
                {
                    iMaxDayThreshold = 30;
                }

                // Get trade days before today.
                var daNowTime = DateTime.Now;
                // Today counts as one of those days, so the loop steps back n - 1 trading days; 30
                // days means 29 steps.
                for (var iIndex = 0; iIndex < iMaxDayThreshold - 1; iIndex++)
                {
                    daNowTime = GlobalFunction.GetBeforeTradeDateTime(daNowTime, m_strSymbol);
                }

                // Set enabled time range.
                var daNowDate = DateTime.Now.Date;
                objTimePicker.timePicker.SetEnabledTimeRange(daNowTime.Date, daNowDate);

                // Set timepicker disabled time range.
                for (; daNowTime.Date <= daNowDate; daNowTime = daNowTime.AddDays(1))
                {
                    // Each holiday is blocked from midnight to one tick before the next midnight.
                    if (GlobalDefine.QuoteService.IsHoliday(daNowTime.ToString("yyyyMMdd"), m_strSymbol))
                    {
                        objTimePicker.timePicker.SetDisableTimeRange(daNowTime.Date, daNowTime.Date.AddDays(1).AddTicks(-1));
                    }
                }

                // Open timepicker.
                var result = objTimePicker.ShowDialog();

                // Check result.
                if (result == true && m_objFirstChart != null)
                {
                    // Get start time of chart.
                    var daStartTime = m_objFirstChart.GetStartTime();

                    // Get time of time picker.
                    var daPicker = objTimePicker.DateTime;

                    // Adjust open time.
                    if (objTimePicker.timePicker.TimeInputType == M2TimePicker.TimeInputType.DateAndTime)
                    {
                        // With date-and-time input, the picked clock time is replaced by the
                        // session open time of the current interval.
                        if (GlobalFunction.GetOpenTime(m_objSetting.TradingTimeInfo, IntervalType, Interval, out Time objOpenTime))
                        {
                            daPicker = new DateTime(daPicker.Year, daPicker.Month, daPicker.Day, objOpenTime.Hours, objOpenTime.Minutes, objOpenTime.Seconds);
                        }
                    }

                    // Get timepicker index in chart.
                    var iStartIndex = 0;
                    var bIsFakeTime = false;
                    // Dates before the chart's first time are mapped through
                    // GetFakeTimeByRealTime, and the jump then waits for more data to load.
                    if (daPicker >= daStartTime)
                    {
                        iStartIndex = m_objFirstChart.GetIndexByTime(daPicker);
                    }
                    else
                    {
                        var daFakeTime = GetFakeTimeByRealTime(daPicker);
                        iStartIndex = m_objFirstChart.GetIndexByTime(daFakeTime);
                        bIsFakeTime = true;
                    }

                    // Debug
                    m_objLog.WriteLog(string.Format("Jump to:{0}, timepicker time:{1}, startTime:{2}, index:{3}", daPicker, objTimePicker.DateTime, daStartTime, iStartIndex));
                    // -1 means no slot was found, and the view is left unchanged.
                    if (iStartIndex == -1)
                    {
                        return;
                    }

                    // Unlink fix amount of time button and mouse state.
                    OnTimeAmountClick(0);

                    // Get end time of chart.
                    var iMaxSeriesCount = m_objFirstChart.GetMaxSeriesCount();

                    // Increase some space.
                    var iSpace = iMaxSeriesCount - iStartIndex;
                    // For example, a start of 500 with 520 slots gives a space of 20 and an end of
                    // 524. That width of 24 is under 30, so the end becomes 530.
                    var iEndIndex = iMaxSeriesCount + Convert.ToInt32(iSpace * 0.2);

                    // Special handling.
                    if (iEndIndex - iStartIndex < m_iMinVisibleRange)
                    {
                        iEndIndex = iStartIndex + m_iMinVisibleRange;
                    }

                    // Jump to selected time.
                    if (bIsFakeTime)
                    {
                        // Process insufficient data.
                        m_objModel.IsLoading = true;
                        // The loading bar is shown at once. ProcessInsufficientData below sets the
                        // flag back to false if no chart reports loading.
                        LoadingBarChanged?.Invoke();

                        // Backup mode and change.
                        if (IsFixedDays)
                        {
                            // Clear all series filled times.
                            ClearAllChartFilledTimes();

                            // Clear fixdays mode limit.
                            VisibleRangeLimit = null;
                            // Leaving fixed days here matches OnIntervalChanged: filled times and
                            // the limit are cleared, and 1-minute bars are set directly.
                            FixedDays = 0;

                            // Use fixed interval
                            Interval = 1;
                            IntervalType = IntervalType.Minute;

                            // Update time amount button.
                            IsShowTimeAmountButtons = true;
                            UpdateLine(false);
                        }

                        // Update visible range without cal.
                        m_objModel.VisibleRange = new IndexRange(iStartIndex, iEndIndex);

                        // RaisePropertyChanged
                        RaisePropertyChanged("VisibleRange");

                        // Process insufficient data.
                        ProcessInsufficientData();
                    }
                    else
                    {
                        // Clear fixdays mode to exit.
                        if (IsFixedDays)
                        {
                            // Clear all series filled times.
                            ClearAllChartFilledTimes();

                            // Clear fixdays mode limit.
                            VisibleRangeLimit = null;
                            FixedDays = 0;

                            // Use fixed interval
                            Interval = 1;
                            IntervalType = IntervalType.Minute;

                            // Update time amount button.
                            IsShowTimeAmountButtons = true;
                            UpdateLine(false);
                        }

                        // Update visible range without cal.
                        m_objModel.VisibleRange = new IndexRange(iStartIndex, iEndIndex);

                        // RaisePropertyChanged
                        RaisePropertyChanged("VisibleRange");
                    }

                    // Update annotations.
                    UpdateAnnotations();
                }
            }
            catch (Exception e)
            {
                m_objLog.WriteLog(string.Format("{0}", e));
            }
        }

        /// <summary>
        /// Get fake time by real time.
        /// </summary>
        /// <param name="realDate">Real time.</param>
        /// <returns>Fake time</returns>
        private DateTime GetFakeTimeByRealTime(DateTime realDate)
        {
            if (m_objFirstChart == null)
            {
                // Without a displayed chart, the picked time is returned unchanged.
                return realDate;
            }

            var dayCount = 0;
            var daToday = DateTime.Now.Date;
            // Count the trading days between the picked date and today; a date three trading days
            // back gives 3.
            while (realDate.Date < daToday)
            {
                daToday = GlobalFunction.GetBeforeTradeDateTime(daToday, m_strSymbol);
                dayCount++;
            }

            var realTimes = default(SortedDictionary<DateTime, double>);
            if (IntervalType == IntervalType.Second)
            {
                // The blank-time key is "{Interval}-Second" for second bars and "Minute" for
                // minute bars.
                realTimes = m_objFirstChart.MapBlankData[string.Format("{0}-{1}", Interval, IntervalType.Second)];
            }
            else
            {
                realTimes = m_objFirstChart.MapBlankData[string.Format("{0}", IntervalType.Minute)];
            }
            var lastTime = realTimes.Last().Key.Date;
            // Step back dayCount calendar days with AddDays from the last date in the blank table,
            // and keep the picked clock time.
            var fakeDate = lastTime.AddDays(-dayCount);

            return new DateTime(fakeDate.Year, fakeDate.Month, fakeDate.Day, realDate.Hour, realDate.Minute, realDate.Second);
        }

        #region Interface INotifyPropertyChanged
        /// <summary>
        /// INotifyPropertyChanged interface get or set event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// INotifyPropertyChanged method raise property changed.
        /// </summary>
        /// <param name="strPropertyName">Caller member name.</param>
        private void RaisePropertyChanged([CallerMemberName] string strPropertyName = "")
        {
            // The parameter is not null
            if (PropertyChanged != null)
            {
                // Event Call
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
            }
        }
        #endregion Interface INotifyPropertyChanged

        /// <summary>
        /// Cache visible range.
        /// </summary>
        internal void CacheVisibleRange()
        {
            // One backup slot only; a second call overwrites the first.
            visibleRangeBak = VisibleRange;
        }

        /// <summary>
        /// Restore visible range.
        /// </summary>
        internal void ResotreVisibleRange()
        {
            // Restoring is one-shot: the backup is cleared, so a second call does nothing. The
            // value still goes through the setter's clamps.
            if (visibleRangeBak != null)
            {
                VisibleRange = visibleRangeBak as IndexRange;
                visibleRangeBak = null;
            }
        }

        /// <summary>
        /// Scroll viewer line scroll.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">Mouse wheel event.</param>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Get sender.
            ScrollViewer objScrollViewer = (ScrollViewer)sender;

            // Scrolling mouse wheel.
            if (e.Delta < 0)
            {
                // The vertical wheel scrolls sideways, with down moving right. The event is marked
                // handled so no outer element scrolls as well.
                objScrollViewer.LineRight();
            }
            else
            {
                objScrollViewer.LineLeft();
            }

            // Change value.
            e.Handled = true;
        }

        /// <summary>
        /// Clear all chart filled times to null.
        /// </summary>
        private void ClearAllChartFilledTimes()
        {
            // Clear all chart data.
            lock (m_objLock_TechnicalCharts)
            {
                // Clear filled time in all chart.
                foreach (var tChart in TechnicalCharts)
                {
                    tChart.ClearAllSeriesFilledTradingTimes();
                }
            }
        }

        /// <summary>
        /// 點擊技線圖右下角按鈕後改變 Y 軸數值顯示方式
        /// </summary>
        /// <param name="sender">The sender object that</param>
        /// <param name="e">Routed event</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between the two display types; the setter refreshes the series display
            // values.
            if (YAxisDisplayType == YAxisDisplayType.Price)
            {
                YAxisDisplayType = YAxisDisplayType.PriceAndPercentage;
            }
            else
            {
                YAxisDisplayType = YAxisDisplayType.Price;
            }
        }
    }
}
