using System;
using System.Collections.Generic;

namespace M2UIControl.Models
{
    /// <summary>
    /// Setting the host hands to TimelineChartView.Initial: the day choices of the time-amount
    /// buttons and the trading sessions of the symbol.
    /// </summary>
    public class TechnicalCharSetting
    {
        public List<int> DaysForSec { get; set; }
        public List<int> DaysForMin { get; set; }
        public List<TradingTimeInfo> TradingTimeInfo { get; set; }
    }

    /// <summary>
    /// One trading session, in the order of the trading day.
    /// </summary>
    public class TradingTimeInfo
    {
        public Time OpenTime { get; set; }
        public Time CloseTime { get; set; }
    }

    /// <summary>
    /// A time of day.
    /// </summary>
    public class Time
    {
        public Time(int iHours, int iMinutes, int iSeconds)
        {
            Hours = iHours;
            Minutes = iMinutes;
            Seconds = iSeconds;
        }

        public int Hours { get; }
        public int Minutes { get; }
        public int Seconds { get; }

        public TimeSpan ToTimeSpan() => new TimeSpan(Hours, Minutes, Seconds);
    }

    /// <summary>
    /// One point of a line: its time and value.
    /// </summary>
    public class PointData
    {
        public DateTime TradeingTime { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// A real-time point held back until the line's history has arrived.
    /// </summary>
    public class HoldRealData
    {
        public HoldRealData(string strName, DateTime daTime, double dValue)
        {
            Name = strName;
            Time = daTime;
            Value = dValue;
        }

        public string Name { get; }
        public DateTime Time { get; }
        public double Value { get; }
    }
}
