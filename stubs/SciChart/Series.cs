// Stand-in for SciChart's renderable series and palette providers
// (SciChart.Charting.Visuals.RenderableSeries, SciChart.Charting.Visuals.PaletteProviders): a series
// keeps its data series, axis ids, colours and palette provider; none is drawn.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PaletteProviders;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }
        string XAxisId { get; set; }
        string YAxisId { get; set; }
        IPaletteProvider PaletteProvider { get; set; }
        Color Stroke { get; set; }
        int StrokeThickness { get; set; }
    }

    /// <summary>
    /// The axis ids, palette provider, Stroke and StrokeThickness are plain properties here, so a
    /// binding cannot target them; in SciChart they are dependency properties.
    /// </summary>
    public abstract class BaseRenderableSeries : Control, IRenderableSeries
    {
        public static readonly DependencyProperty DataSeriesProperty = DependencyProperty.Register(
            nameof(DataSeries), typeof(IDataSeries), typeof(BaseRenderableSeries));

        public IDataSeries DataSeries
        {
            get => (IDataSeries)GetValue(DataSeriesProperty);
            set => SetValue(DataSeriesProperty, value);
        }

        public string XAxisId { get; set; } = AxisBase.DefaultAxisId;
        public string YAxisId { get; set; } = AxisBase.DefaultAxisId;
        public IPaletteProvider PaletteProvider { get; set; }
        public Color Stroke { get; set; }
        public int StrokeThickness { get; set; } = 1;
    }

    public class FastLineRenderableSeries : BaseRenderableSeries { }

    public class FastColumnRenderableSeries : BaseRenderableSeries { }

    public class FastMountainRenderableSeries : BaseRenderableSeries { }
}

namespace SciChart.Charting.Visuals.PaletteProviders
{
    using SciChart.Charting.Visuals.RenderableSeries;

    /// <summary>Told when a series begins to draw; the stand-in draws none, so it is never told.</summary>
    public interface IPaletteProvider
    {
        void OnBeginSeriesDraw(IRenderableSeries series);
    }

    public interface IStrokePaletteProvider : IPaletteProvider
    {
        Color? OverrideStrokeColor(IRenderableSeries series, int index, IPointMetadata metadata);
    }

    public interface IFillPaletteProvider : IPaletteProvider
    {
        Brush OverrideFillBrush(IRenderableSeries series, int index, IPointMetadata metadata);
    }
}
