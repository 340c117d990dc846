using M2UIControl.Enums;
using M2UIControl.Models;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace M2UIControl.Utilities
{
    /// <summary>
    /// Time and colour helpers shared by the chart view and its panes.
    /// </summary>
    public static class GlobalFunction
    {
        /// <summary>
        /// Whether the time of day lies in one of the sessions, open and close included. A
        /// session whose open is later than its close runs over midnight.
        /// </summary>
        public static bool CanDraw(DateTime daTime, List<TradingTimeInfo> arrTradingTimeInfo)
        {
            var objTime = daTime.TimeOfDay;
            foreach (var objInfo in arrTradingTimeInfo ?? new List<TradingTimeInfo>())
            {
                TimeSpan objOpen = objInfo.OpenTime.ToTimeSpan(), objClose = objInfo.CloseTime.ToTimeSpan();
                if (objOpen <= objClose ? objTime >= objOpen && objTime <= objClose : objTime >= objOpen || objTime <= objClose)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A time that can be drawn is kept as it is; any other gives false.
        /// </summary>
        public static bool TryGetDrawableTime(DateTime daTime, List<TradingTimeInfo> arrTradingTimeInfo, out DateTime daDrawableTime)
        {
            daDrawableTime = daTime;
            return CanDraw(daTime, arrTradingTimeInfo);
        }

        /// <summary>
        /// The minute slot a real-time point falls in, stamped with the minute's end: 09:00:05
        /// gives 09:01:00.
        /// </summary>
        public static DateTime ConvertToMinTime(DateTime daTime)
        {
            return ConvertToZeroSecond(daTime).AddMinutes(1);
        }

        /// <summary>
        /// The time with its seconds and fractions cut: 09:00:05 gives 09:00:00.
        /// </summary>
        public static DateTime ConvertToZeroSecond(DateTime daTime)
        {
            return new DateTime(daTime.Year, daTime.Month, daTime.Day, daTime.Hour, daTime.Minute, 0);
        }

        /// <summary>
        /// The first slot of the trading day for the interval: the first session's open plus one
        /// interval, minutes rounded up to a multiple of the interval. False with no session.
        /// </summary>
        public static bool GetOpenTime(List<TradingTimeInfo> arrTradingTimeInfo, IntervalType enumType, int iInterval, out Time objOpenTime)
        {
            objOpenTime = null;
            if (arrTradingTimeInfo == null || arrTradingTimeInfo.Count == 0)
            {
                return false;
            }
            var objOpen = arrTradingTimeInfo[0].OpenTime.ToTimeSpan();
            iInterval = Math.Max(iInterval, 1);
            var objSlot = enumType == IntervalType.Second
                ? objOpen.Add(TimeSpan.FromSeconds(iInterval))
                : new TimeSpan(objOpen.Hours, 0, 0).Add(TimeSpan.FromMinutes((objOpen.Minutes / iInterval + 1) * iInterval));
            objOpenTime = new Time(objSlot.Hours, objSlot.Minutes, objSlot.Seconds);
            return true;
        }

        /// <summary>
        /// The trading day before the given one, stepping over the quote service's holidays.
        /// </summary>
        public static DateTime GetBeforeTradeDateTime(DateTime daTime, string strSymbol)
        {
            do
            {
                daTime = daTime.AddDays(-1);
            }
            while (GlobalDefine.QuoteService != null && GlobalDefine.QuoteService.IsHoliday(daTime.ToString("yyyyMMdd"), strSymbol));
            return daTime;
        }

        /// <summary>
        /// Whether two values differ by less than one millionth.
        /// </summary>
        public static bool AlmostEqual(this double dValue, double dOther)
        {
            return Math.Abs(dValue - dOther) < 1e-6;
        }

        /// <summary>
        /// Black text on a light background, white on a dark one.
        /// </summary>
        public static Color CalculateForegroundColor(Color objBackground)
        {
            return objBackground.R * 0.299 + objBackground.G * 0.587 + objBackground.B * 0.114 > 128 ? Colors.Black : Colors.White;
        }
    }
}
