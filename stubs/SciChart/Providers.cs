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
        public abstract IList<T> GetMajorTicks(IAxisParams axis);
    }

    /// <summary>The base of the parts' numeric tick providers, which place their own ticks.</summary>
    public abstract class NumericTickProvider : TickProvider<double> { }
}
