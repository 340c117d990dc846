// Stand-in for SciChart's chart surface (SciChart.Charting.Visuals): it holds the series, axes,
// annotations and modifiers that the views give it, so that their bindings and the parts' code
// reach them, and draws nothing.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;

namespace SciChart.Charting.Visuals
{
    public class SciChartSurface : Control
    {
        private ObservableCollection<IRenderableSeries> renderableSeries;
        private AxisCollection xAxes, yAxes;
        private AnnotationCollection annotations;
        private IChartModifier chartModifier;

        public SciChartSurface()
        {
            RenderableSeries = new ObservableCollection<IRenderableSeries>();
            XAxes = new AxisCollection();
            YAxes = new AxisCollection();
            Annotations = new AnnotationCollection();
        }

        /// <summary>
        /// The stand-in holds no licence and draws nothing, so the key is neither checked nor kept.
        /// </summary>
        public static void SetRuntimeLicenseKey(string key) { }

        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get => renderableSeries;
            set => renderableSeries = Adopt(renderableSeries, value);
        }

        public AxisCollection XAxes
        {
            get => xAxes;
            set => xAxes = Adopt(xAxes, value);
        }

        public AxisCollection YAxes
        {
            get => yAxes;
            set => yAxes = Adopt(yAxes, value);
        }

        /// <summary>The first X axis; setting it replaces all X axes.</summary>
        public IAxis XAxis
        {
            get => XAxes.FirstOrDefault();
            set { while (XAxes.Count > 0) XAxes.RemoveAt(0); if (value != null) XAxes.Add(value); }
        }

        /// <summary>The first Y axis; setting it replaces all Y axes.</summary>
        public IAxis YAxis
        {
            get => YAxes.FirstOrDefault();
            set { while (YAxes.Count > 0) YAxes.RemoveAt(0); if (value != null) YAxes.Add(value); }
        }

        public AnnotationCollection Annotations
        {
            get => annotations;
            set => annotations = Adopt(annotations, value);
        }

        public IChartModifier ChartModifier
        {
            get => chartModifier;
            set
            {
                Release(chartModifier);
                chartModifier = value;
                Take(value);
            }
        }

        /// <summary>Nothing is drawn, so there is nothing to prepare when the view loads.</summary>
        public void OnLoad() { }

        /// <summary>Sets each axis that has data to show all of it.</summary>
        public void ZoomExtents()
        {
            foreach (var axis in XAxes.Concat(YAxes))
            {
                var range = axis.DataRange;
                if (range != null) axis.VisibleRange = range;
            }
        }

        // The parts' objects become logical children of the surface, so that bindings in them see
        // the view's DataContext and the axes find the series that they measure.
        private T Adopt<T>(T old, T value) where T : class, INotifyCollectionChanged, System.Collections.IEnumerable
        {
            if (old != null)
            {
                old.CollectionChanged -= OnChildrenChanged;
                foreach (var item in old) Release(item);
            }
            if (value != null)
            {
                value.CollectionChanged += OnChildrenChanged;
                foreach (var item in value) Take(item);
            }
            return value;
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null) foreach (var item in e.OldItems) Release(item);
            if (e.NewItems != null) foreach (var item in e.NewItems) Take(item);
        }

        private void Take(object item)
        {
            if (item is AxisBase axis) axis.ParentSurface = this;
            if (item is FrameworkElement element && element.Parent == null) AddLogicalChild(element);
        }

        private void Release(object item)
        {
            if (item is AxisBase axis && axis.ParentSurface == this) axis.ParentSurface = null;
            if (item is FrameworkElement element && element.Parent == this) RemoveLogicalChild(element);
        }
    }

    /// <summary>Nothing is drawn, so the setting only keeps its value.</summary>
    public static class EffectManager
    {
        public static bool EnableDropShadows { get; set; } = true;
    }
}
