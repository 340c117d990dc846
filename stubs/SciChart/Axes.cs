// Stand-in for SciChart's axes (SciChart.Charting.Visuals.Axes and .DiscontinuousAxis): they keep
// their id, ranges and providers; none is drawn.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    /// <summary>
    /// SciChart's AxisAlignment also has Top, Bottom and Default; only Left and Right are here.
    /// </summary>
    public enum AxisAlignment { Left, Right }

    public enum AutoRange { Once, Always, Never }

    /// <summary>What a tick or label provider reads of its axis.</summary>
    public interface IAxisParams
    {
        IRange VisibleRange { get; }
    }

    public interface IAxis : IAxisParams
    {
        string Id { get; set; }
        new IRange VisibleRange { get; set; }
        /// <summary>The range of the data on this axis, or null where it has none.</summary>
        IRange DataRange { get; }
        AxisAlignment AxisAlignment { get; set; }
        Visibility Visibility { get; set; }
        double Width { get; set; }
    }

    public abstract class AxisBase : Control, IAxis
    {
        public const string DefaultAxisId = "DefaultAxisId";

        public static readonly DependencyProperty VisibleRangeProperty = DependencyProperty.Register(
            nameof(VisibleRange), typeof(IRange), typeof(AxisBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty VisibleRangeLimitProperty = DependencyProperty.Register(
            nameof(VisibleRangeLimit), typeof(IRange), typeof(AxisBase));
        public static readonly DependencyProperty GrowByProperty = DependencyProperty.Register(
            nameof(GrowBy), typeof(IRange<double>), typeof(AxisBase));
        public static readonly DependencyProperty AutoRangeProperty = DependencyProperty.Register(
            nameof(AutoRange), typeof(AutoRange), typeof(AxisBase), new PropertyMetadata(AutoRange.Once));
        public static readonly DependencyProperty LabelProviderProperty = DependencyProperty.Register(
            nameof(LabelProvider), typeof(ILabelProvider), typeof(AxisBase));
        public static readonly DependencyProperty TickProviderProperty = DependencyProperty.Register(
            nameof(TickProvider), typeof(ITickProvider), typeof(AxisBase));

        /// <summary>
        /// These three are plain properties, so a binding cannot target them; in SciChart they are
        /// dependency properties.
        /// </summary>
        public string Id { get; set; } = DefaultAxisId;
        public AxisAlignment AxisAlignment { get; set; }
        public string TextFormatting { get; set; }

        public IRange VisibleRange
        {
            get => (IRange)GetValue(VisibleRangeProperty);
            set => SetValue(VisibleRangeProperty, value);
        }

        public IRange VisibleRangeLimit
        {
            get => (IRange)GetValue(VisibleRangeLimitProperty);
            set => SetValue(VisibleRangeLimitProperty, value);
        }

        public IRange<double> GrowBy
        {
            get => (IRange<double>)GetValue(GrowByProperty);
            set => SetValue(GrowByProperty, value);
        }

        public AutoRange AutoRange
        {
            get => (AutoRange)GetValue(AutoRangeProperty);
            set => SetValue(AutoRangeProperty, value);
        }

        public ILabelProvider LabelProvider
        {
            get => (ILabelProvider)GetValue(LabelProviderProperty);
            set => SetValue(LabelProviderProperty, value);
        }

        public ITickProvider TickProvider
        {
            get => (ITickProvider)GetValue(TickProviderProperty);
            set => SetValue(TickProviderProperty, value);
        }

        /// <summary>The surface that holds this axis, if any.</summary>
        public SciChartSurface ParentSurface { get; internal set; }

        /// <summary>
        /// Null for every axis type here but CategoryDateTimeAxis, so ZoomExtents leaves the
        /// visible ranges of those axes as they are, where SciChart fits each axis to its data.
        /// </summary>
        public virtual IRange DataRange => null;
    }

    public class NumericAxis : AxisBase { }

    /// <summary>X values are placed by index, so its data range is the index range of its series.</summary>
    public class CategoryDateTimeAxis : AxisBase
    {
        public override IRange DataRange
        {
            get
            {
                int count = ParentSurface?.RenderableSeries
                    .Where(s => s.XAxisId == Id && s.DataSeries != null)
                    .Select(s => s.DataSeries.Count).DefaultIfEmpty(0).Max() ?? 0;
                return count == 0 ? null : new IndexRange(0, count - 1);
            }
        }
    }

    public class AxisCollection : ObservableCollection<IAxis>
    {
        public IAxis GetAxisById(string id) => this.FirstOrDefault(a => a.Id == id);
    }
}

namespace SciChart.Charting.Visuals.Axes.DiscontinuousAxis
{
    public class DiscontinuousDateTimeAxis : AxisBase { }
}
