// Stand-in for SciChart's annotations (SciChart.Charting.Visuals.Annotations): they keep their
// position, axis ids, text and shown/hidden state; none is drawn.
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using SciChart.Charting.Visuals.Axes;

namespace SciChart.Charting.Visuals.Annotations
{
    public enum LabelPlacement { Axis }

    public interface IAnnotation { }

    public abstract class AnnotationBase : Control, IAnnotation
    {
        public IComparable X1 { get; set; }
        public IComparable Y1 { get; set; }
        public string YAxisId { get; set; } = AxisBase.DefaultAxisId;
        public bool IsHidden { get; set; }

        public void Show() => IsHidden = false;

        public void Hide() => IsHidden = true;

        /// <summary>Nothing is drawn, so there is nothing to redraw.</summary>
        public void Refresh() { }
    }

    public class HorizontalLineAnnotation : AnnotationBase
    {
        public Brush Stroke { get; set; }
        public bool ShowLabel { get; set; }
        public LabelPlacement LabelPlacement { get; set; }
    }

    public class TextAnnotation : AnnotationBase
    {
        public string Text { get; set; }
    }

    public class AnnotationCollection : ObservableCollection<IAnnotation> { }
}
