// Stand-in for SciChart's ranges (SciChart.Data.Model): plain min/max pairs, as the parts use them.
using System;

namespace SciChart.Data.Model
{
    public interface IRange
    {
        IComparable Min { get; set; }
        IComparable Max { get; set; }
    }

    public interface IRange<T> : IRange where T : IComparable
    {
        new T Min { get; set; }
        new T Max { get; set; }
    }

    /// <summary>
    /// Only Min and Max are kept; SciChart's ranges also notify of changes and offer GrowBy, ClipTo
    /// and Union.
    /// </summary>
    public abstract class Range<T> : IRange<T> where T : IComparable
    {
        protected Range() { }

        protected Range(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; set; }
        public T Max { get; set; }

        IComparable IRange.Min { get => Min; set => Min = (T)value; }
        IComparable IRange.Max { get => Max; set => Max = (T)value; }

        public override string ToString() => $"{Min} ~ {Max}";
    }

    public class DoubleRange : Range<double>
    {
        public DoubleRange(double min, double max) : base(min, max) { }

        public double Diff => Max - Min;
    }

    public class IndexRange : Range<int>
    {
        public IndexRange() { }
        public IndexRange(int min, int max) : base(min, max) { }
    }

    public class DateRange : Range<DateTime>
    {
        public DateRange(DateTime min, DateTime max) : base(min, max) { }
    }

    public class TimeSpanRange : Range<TimeSpan>
    {
        public TimeSpanRange(TimeSpan min, TimeSpan max) : base(min, max) { }
    }
}
