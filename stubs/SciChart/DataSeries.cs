// Stand-in for SciChart's data series (SciChart.Charting.Model.DataSeries): they keep the X and Y
// values they are given, in order, and answer the look-ups the parts make; nothing is drawn.
// Each change and look-up holds SyncRoot, which the parts also lock around their own batches.
using System;
using System.Collections.Generic;
using System.Linq;
using SciChart.Charting.Common.Extensions;

namespace SciChart.Charting.Common.Extensions
{
    public enum SearchMode { Exact, RoundUp }
}

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>Extra data attached to a point; handed to palette providers.</summary>
    public interface IPointMetadata { }

    public interface IDataSeries
    {
        string SeriesName { get; set; }
        int Count { get; }
        object SyncRoot { get; }
        IComparable XMax { get; }
        IComparable YMin { get; }
        IComparable YMax { get; }
        IComparable LatestYValue { get; }
        void Clear();
    }

    public interface IDataSeries<TX, TY> : IDataSeries where TX : IComparable where TY : IComparable
    {
        IList<TX> XValues { get; }
        IList<TY> YValues { get; }
        int FindIndex(IComparable x, SearchMode searchMode = SearchMode.Exact);
        void RemoveRange(int startIndex, int count);
        IDataSeries<TX, TY> Clone();
    }

    public interface IXyDataSeries<TX, TY> : IDataSeries<TX, TY> where TX : IComparable where TY : IComparable
    {
        void Append(TX x, TY y);
        void Append(IEnumerable<TX> x, IEnumerable<TY> y);
        void Update(TX x, TY y);
        void Update(int index, TY y);
        void Insert(int index, TX x, TY y);
    }

    public abstract class DataSeries<TX, TY> : IDataSeries<TX, TY> where TX : IComparable where TY : IComparable
    {
        protected readonly List<TX> xValues = new List<TX>();
        protected readonly List<TY> yValues = new List<TY>();

        public string SeriesName { get; set; }
        public object SyncRoot { get; } = new object();
        public IList<TX> XValues => xValues;
        public IList<TY> YValues => yValues;
        public int Count { get { lock (SyncRoot) return xValues.Count; } }
        public IComparable XMax { get { lock (SyncRoot) return xValues.Count == 0 ? null : xValues.Max(); } }
        public IComparable YMin { get { lock (SyncRoot) return yValues.Count == 0 ? null : yValues.Min(); } }
        public IComparable YMax { get { lock (SyncRoot) return yValues.Count == 0 ? null : yValues.Max(); } }
        public IComparable LatestYValue { get { lock (SyncRoot) return yValues.Count == 0 ? null : yValues[yValues.Count - 1]; } }

        /// <summary>
        /// Exact: the index of the first point at x, or -1. RoundUp takes the data as sorted by X and
        /// gives the first point at or after x (-1 if none).
        /// </summary>
        public int FindIndex(IComparable x, SearchMode searchMode = SearchMode.Exact)
        {
            lock (SyncRoot)
            {
                if (searchMode == SearchMode.RoundUp) return xValues.FindIndex(v => v.CompareTo(x) >= 0);
                return xValues.FindIndex(v => v.CompareTo(x) == 0);
            }
        }

        public void Clear()
        {
            lock (SyncRoot)
            {
                xValues.Clear();
                foreach (var values in ValueLists()) values.Clear();
            }
        }

        public void RemoveRange(int startIndex, int count)
        {
            lock (SyncRoot)
            {
                xValues.RemoveRange(startIndex, count);
                foreach (var values in ValueLists()) values.RemoveRange(startIndex, count);
            }
        }

        public IDataSeries<TX, TY> Clone()
        {
            lock (SyncRoot)
            {
                var copy = (DataSeries<TX, TY>)Activator.CreateInstance(GetType());
                copy.SeriesName = SeriesName;
                copy.xValues.AddRange(xValues);
                foreach (var (to, from) in copy.ValueLists().Zip(ValueLists())) to.AddRange(from);
                return copy;
            }
        }

        /// <summary>The lists of Y-side values, each one entry per X value.</summary>
        protected virtual IEnumerable<List<TY>> ValueLists()
        {
            yield return yValues;
        }
    }

    public class XyDataSeries<TX, TY> : DataSeries<TX, TY>, IXyDataSeries<TX, TY> where TX : IComparable where TY : IComparable
    {
        public void Append(TX x, TY y)
        {
            lock (SyncRoot)
            {
                xValues.Add(x);
                yValues.Add(y);
            }
        }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            lock (SyncRoot)
            {
                xValues.AddRange(x);
                yValues.AddRange(y);
            }
        }

        /// <summary>Sets the Y value of the first point at x; with no point at x nothing changes.</summary>
        public void Update(TX x, TY y)
        {
            lock (SyncRoot)
            {
                int i = FindIndex(x);
                if (i >= 0) yValues[i] = y;
            }
        }

        public void Update(int index, TY y)
        {
            lock (SyncRoot) yValues[index] = y;
        }

        public void Insert(int index, TX x, TY y)
        {
            lock (SyncRoot)
            {
                xValues.Insert(index, x);
                yValues.Insert(index, y);
            }
        }
    }

    /// <summary>Open, high, low and close per X; the close values are the series' Y values.</summary>
    public class OhlcDataSeries<TX, TY> : DataSeries<TX, TY> where TX : IComparable where TY : IComparable
    {
        private readonly List<TY> openValues = new List<TY>();
        private readonly List<TY> highValues = new List<TY>();
        private readonly List<TY> lowValues = new List<TY>();

        public IList<TY> OpenValues => openValues;
        public IList<TY> HighValues => highValues;
        public IList<TY> LowValues => lowValues;
        public IList<TY> CloseValues => yValues;

        public void Append(IEnumerable<TX> x, IEnumerable<TY> open, IEnumerable<TY> high, IEnumerable<TY> low, IEnumerable<TY> close)
        {
            lock (SyncRoot)
            {
                xValues.AddRange(x);
                openValues.AddRange(open);
                highValues.AddRange(high);
                lowValues.AddRange(low);
                yValues.AddRange(close);
            }
        }

        /// <summary>Sets the four values of the first point at x; with no point at x nothing changes.</summary>
        public void Update(TX x, TY open, TY high, TY low, TY close)
        {
            lock (SyncRoot)
            {
                int i = FindIndex(x);
                if (i < 0) return;
                openValues[i] = open;
                highValues[i] = high;
                lowValues[i] = low;
                yValues[i] = close;
            }
        }

        protected override IEnumerable<List<TY>> ValueLists()
        {
            yield return yValues;
            yield return openValues;
            yield return highValues;
            yield return lowValues;
        }
    }
}
