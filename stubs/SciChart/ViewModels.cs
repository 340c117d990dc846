// Stand-in for SciChart's chart view models (SciChart.Charting.Model.ChartSeries) and the pane
// contract of its trade charts (SciChart.Charting.Visuals.TradeChart): bindable holders of a
// series' data and style and of an axis marker's value, as the parts' view models set them.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PaletteProviders;

namespace SciChart.Charting.Model.ChartSeries
{
    public abstract class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public interface IRenderableSeriesViewModel
    {
        IDataSeries DataSeries { get; set; }
        string XAxisId { get; set; }
        string YAxisId { get; set; }
        Color Stroke { get; set; }
        int StrokeThickness { get; set; }
        bool IsVisible { get; set; }
    }

    public abstract class BaseRenderableSeriesViewModel : BindableObject, IRenderableSeriesViewModel
    {
        private IDataSeries dataSeries;
        private string xAxisId = AxisBase.DefaultAxisId, yAxisId = AxisBase.DefaultAxisId;
        private Color stroke;
        private int strokeThickness = 1;
        private bool isVisible = true;
        private IPaletteProvider paletteProvider;

        public IDataSeries DataSeries { get => dataSeries; set => Set(ref dataSeries, value); }
        public string XAxisId { get => xAxisId; set => Set(ref xAxisId, value); }
        public string YAxisId { get => yAxisId; set => Set(ref yAxisId, value); }
        public Color Stroke { get => stroke; set => Set(ref stroke, value); }
        public int StrokeThickness { get => strokeThickness; set => Set(ref strokeThickness, value); }
        public bool IsVisible { get => isVisible; set => Set(ref isVisible, value); }
        public IPaletteProvider PaletteProvider { get => paletteProvider; set => Set(ref paletteProvider, value); }
    }

    public class LineRenderableSeriesViewModel : BaseRenderableSeriesViewModel { }

    public class ColumnRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        private Brush fill;
        private double dataPointWidth = 0.4;

        public Brush Fill { get => fill; set => Set(ref fill, value); }
        /// <summary>Column width as a fraction of the spacing between points.</summary>
        public double DataPointWidth { get => dataPointWidth; set => Set(ref dataPointWidth, value); }
    }

    /// <summary>A marker on a Y axis at Y1 that shows FormattedValue.</summary>
    public class AxisMarkerAnnotationViewModel : BindableObject
    {
        private object y1;
        private string yAxisId = AxisBase.DefaultAxisId, formattedValue;
        private bool isHidden;
        private Brush background, foreground;

        public object Y1 { get => y1; set => Set(ref y1, value); }
        public string YAxisId { get => yAxisId; set => Set(ref yAxisId, value); }
        public string FormattedValue { get => formattedValue; set => Set(ref formattedValue, value); }
        public bool IsHidden { get => isHidden; set => Set(ref isHidden, value); }
        public Brush Background { get => background; set => Set(ref background, value); }
        public Brush Foreground { get => foreground; set => Set(ref foreground, value); }
    }
}

namespace SciChart.Charting.Visuals.TradeChart
{
    /// <summary>A pane of a multi-pane chart; the parts' panes are their own view models.</summary>
    public interface IChildPane { }
}
