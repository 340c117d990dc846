using M2UIControl.Views;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Core.Extensions;
using System;
using System.Collections.Generic;

namespace M2UIControl.Providers
{
    /// <summary>
    /// Labels the time axis with the slot times; slots after DisplayLimitTime stay unlabelled.
    /// The cursor label keeps the time under the cursor in CursorTime.
    /// </summary>
    public class XAxisLabelProvider : LabelProviderBase
    {
        public DateTime DisplayLimitTime { get; set; }

        public DateTime CursorTime { get; private set; }

        public override string FormatLabel(IComparable dataValue)
        {
            var daTime = dataValue.ToDateTime();
            return daTime > DisplayLimitTime ? "" : daTime.ToString("HH:mm");
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            CursorTime = dataValue.ToDateTime();
            return CursorTime.ToString("HH:mm:ss");
        }
    }

    /// <summary>
    /// Puts a time-axis tick on each slot of the first displayed chart that starts an hour.
    /// </summary>
    public class XAxisTickProvider : TickProvider<double>
    {
        private readonly TimelineChartView m_objView;

        public XAxisTickProvider(TimelineChartView objView)
        {
            m_objView = objView;
        }

        public override IList<double> GetMajorTicks(IAxisParams axis)
        {
            var arrTicks = new List<double>();
            if (axis.VisibleRange == null || m_objView.TechnicalCharts == null || m_objView.TechnicalCharts.Count == 0)
            {
                return arrTicks;
            }
            var objChart = m_objView.TechnicalCharts[0];
            string strName = objChart.GetFirstVisibleLineName();
            int iMin = Math.Max(0, Convert.ToInt32(axis.VisibleRange.Min)), iMax = Math.Min(Convert.ToInt32(axis.VisibleRange.Max), objChart.GetMaxSeriesCount() - 1);
            for (int i = iMin; i <= iMax && objChart.GetVauleByIndex(i, strName, out var objValue); i++)
            {
                if (objValue.Key.Minute == 0 && objValue.Key.Second == 0)
                {
                    arrTicks.Add(i);
                }
            }
            return arrTicks;
        }
    }

    /// <summary>
    /// Labels a value axis with the given number of decimals, with a "%" in percent mode.
    /// </summary>
    public class YAxisLabelProvider : LabelProviderBase
    {
        private readonly int m_iDecimalPoint;

        public YAxisLabelProvider(int iDecimalPoint)
        {
            m_iDecimalPoint = iDecimalPoint;
        }

        public bool IsPercentMode { get; set; }

        public override string FormatLabel(IComparable dataValue)
        {
            return Convert.ToDouble(dataValue).ToString("F" + m_iDecimalPoint) + (IsPercentMode ? "%" : "");
        }
    }
}
