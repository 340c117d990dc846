// Stand-in for SciChart's label and tick providers (SciChart.Charting.Visuals.Axes.LabelProviders,
// SciChart.Charting.Numerics.TickProviders): the base classes that the parts' providers extend.
using System;
using System.Collections.Generic;
using SciChart.Charting.Visuals.Axes;

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    public interface ILabelProvider
    {
        string FormatLabel(IComparable dataValue);
        string FormatCursorLabel(IComparable dataValue);
    }

    public abstract class LabelProviderBase : ILabelProvider
    {
        public virtual string FormatLabel(IComparable dataValue) => dataValue?.ToString() ?? "";

        public virtual string FormatCursorLabel(IComparable dataValue) => FormatLabel(dataValue);
    }

    public class NumericLabelProvider : LabelProviderBase { }

    public class DiscontinuousDateTimeLabelProvider : LabelProviderBase { }
}

namespace SciChart.Charting.Numerics.TickProviders
{
    public interface ITickProvider { }

    public abstract class TickProvider<T> : ITickProvider where T : IComparable
    {
        public virtual IList<T> GetMinorTicks(IAxisParams axis) => new List<T>();
        public abstract IList<T> GetMajorTicks(IAxisParams axis);
    }

    /// <summary>Ticks at each multiple of the axis' delta inside its visible range.</summary>
    public class NumericTickProvider : TickProvider<double>
    {
        public override IList<double> GetMajorTicks(IAxisParams axis)
        {
            var ticks = new List<double>();
            if (axis.VisibleRange == null || axis.MajorDelta == null) return ticks;
            double min = Convert.ToDouble(axis.VisibleRange.Min), max = Convert.ToDouble(axis.VisibleRange.Max);
            double delta = Convert.ToDouble(axis.MajorDelta);
            if (delta <= 0) return ticks;
            for (double tick = Math.Ceiling(min / delta) * delta; tick <= max; tick += delta) ticks.Add(tick);
            return ticks;
        }
    }
}
