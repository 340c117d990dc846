/*
 * Formats X-axis labels where each axis value is an index into the owning control's TrendDataList.
 * The indexed entry's date and precise time become a local HH:mm:ss.fff string through UtcToLocal.
 * Both overrides share this lookup and fall back to the bare index.
 */
using I4Framework;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;
using System.Linq;

namespace TWTickTrend
{
    /// <summary>
    /// TimeLabelProvider
    /// </summary>
    public class DiscontinuousLabelProvider : DiscontinuousDateTimeLabelProvider
    {
        /// <summary>
        /// Must be set by the owner; while it is null, labels show the bare index number.
        /// </summary>
        public SciTickTrendControl ucTT;

        /// <summary>
        /// idate holds yyyymmdd digits. ltime holds HHMMSS followed by six fractional digits, of
        /// which only the first three survive the division by 1000. On a bad value the error is
        /// logged and DateTime's default value is returned.
        /// </summary>
        public static DateTime UtcToLocal(int idate, long ltime)
        {
            DateTime d;
            d = new DateTime();

            try
            {
                // E.g. 93015123456 becomes 93015123, which gives hour 9, minute 30, second 15 and
                // millisecond 123.
                ltime = ltime / 1000;
                DateTime d1 = new DateTime(
                            idate / 10000,
                            idate % 10000 / 100,
                            idate % 100,
                            (int)(ltime / 10000000),     //hour
                            (int)(ltime / 100000 % 100),   //minute
                            (int)(ltime / 1000 % 100),   //second
                            (int)(ltime % 1000)
                );
                // The built value has an unspecified kind, which ToLocalTime treats as UTC.
                d = d1.ToLocalTime();
            }
            catch (Exception ex)
            {

                Func.SystemLogger(Define.LogStatus.系統, "MainControl", ex.StackTrace);
                Func.SystemLogger(Define.LogStatus.系統, "UtcToLocal:", idate.ToString() + "Time:" + ltime.ToString());
            }



            return d;
        }

        public override string FormatLabel(IComparable dataValue)
        {
            try
            {
                int n = 0;
                // If the text doesn't parse as an int, n stays 0 and item 0's time is shown. A
                // negative n passes the bound test but throws on the lookup, which yields an empty
                // label.
                int.TryParse(dataValue.ToString(), out n);

                if (ucTT != null && ucTT.TrendDataList != null && n < ucTT.TrendDataList.Count)
                {
                    var ldate = ucTT.TrendDataList[n].Date;
                    var d = ucTT.TrendDataList[n].PreciseTime;
                    var dt = UtcToLocal(ldate, d);

                    return dt.ToString("HH:mm:ss") + string.Format(@".{0:000}", d / 1000 % 1000);
                }
                else
                {
                    return n.ToString();
                }
            }
            catch (Exception)
            {
                return "";
            }

        }

        /// <summary>
        /// Uses the same index lookup and time format as FormatLabel, so cursor and axis labels
        /// agree.
        /// </summary>
        public override string FormatCursorLabel(IComparable dataValue)
        {
            try
            {
                int n = 0;
                int.TryParse(dataValue.ToString(), out n);

                if (ucTT != null && ucTT.TrendDataList != null && n < ucTT.TrendDataList.Count)
                {
                    var ldate = ucTT.TrendDataList[n].Date;

                    var d = ucTT.TrendDataList[n].PreciseTime;
                    var dt = UtcToLocal(ldate, d);

                    return dt.ToString("HH:mm:ss") + string.Format(@".{0:000}", d / 1000 % 1000);
                }
                else
                {
                    return n.ToString();
                }
            }
            catch (Exception)
            {
                return "";
            }

        }
    }
}
