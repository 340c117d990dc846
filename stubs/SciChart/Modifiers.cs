// Stand-in for SciChart's chart modifiers (SciChart.Charting.ChartModifiers) and the cursor data
// they publish (SciChart.Charting.Model.ChartData). The stand-in surface passes no mouse input on,
// so the modifiers keep their settings and publish no series values.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using SciChart.Charting.Model.ChartData;
using SciChart.Core.Utility.Mouse;

namespace SciChart.Charting
{
    /// <summary>
    /// SciChart's XyDirection also has YDirection and XYDirection; only XDirection is here.
    /// </summary>
    public enum XyDirection { XDirection }

    public enum ActionType { Zoom, Pan }
}

namespace SciChart.Charting.Model.ChartData
{
    /// <summary>One series' values at the cursor.</summary>
    public class SeriesInfo
    {
        public string SeriesName { get; set; }
        public IComparable YValue { get; set; }
        public string FormattedXValue { get; set; }
        public double Value { get; set; }
    }

    public class ChartDataObject
    {
        public ObservableCollection<SeriesInfo> SeriesInfo { get; set; } = new ObservableCollection<SeriesInfo>();
    }
}

namespace SciChart.Charting.ChartModifiers
{
    public interface IChartModifier { }

    public abstract class ChartModifierBase : Control, IChartModifier
    {
        public virtual void OnModifierMouseWheel(ModifierMouseArgs e) { }
    }

    [ContentProperty(nameof(ChildModifiers))]
    public class ModifierGroup : ChartModifierBase
    {
        public ModifierGroup()
        {
            ChildModifiers.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null)
                    foreach (var item in e.OldItems)
                        if (item is FrameworkElement element && element.Parent == this) RemoveLogicalChild(element);
                if (e.NewItems != null)
                    foreach (var item in e.NewItems)
                        if (item is FrameworkElement element && element.Parent == null) AddLogicalChild(element);
            };
        }

        public ObservableCollection<IChartModifier> ChildModifiers { get; } = new ObservableCollection<IChartModifier>();
    }

    public class MouseWheelZoomModifier : ChartModifierBase
    {
        public ActionType ActionType { get; set; }
        public XyDirection XyDirection { get; set; }
    }

    /// <summary>Base of the modifiers that publish the series' values at the cursor.</summary>
    public abstract class InspectSeriesModifierBase : ChartModifierBase
    {
        public static readonly DependencyProperty SeriesDataProperty = DependencyProperty.Register(
            nameof(SeriesData), typeof(ChartDataObject), typeof(InspectSeriesModifierBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        protected InspectSeriesModifierBase()
        {
            SeriesData = new ChartDataObject();
        }

        public ChartDataObject SeriesData
        {
            get => (ChartDataObject)GetValue(SeriesDataProperty);
            set => SetValue(SeriesDataProperty, value);
        }
    }

    public class CursorModifier : InspectSeriesModifierBase { }

    /// <summary>Marks the last value of each included series on its axis.</summary>
    public class SeriesValueModifier : ChartModifierBase
    {
        public static readonly DependencyProperty IncludeSeriesProperty = DependencyProperty.RegisterAttached(
            "IncludeSeries", typeof(bool), typeof(SeriesValueModifier), new PropertyMetadata(true));

        public static void SetIncludeSeries(DependencyObject element, bool value) => element.SetValue(IncludeSeriesProperty, value);
    }
}
