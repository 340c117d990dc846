/*
 * Copies one symbol's bar series from a BaseControl into a DataTable with eight fixed columns, one
 * row per bar. Despite the method name, no average is computed. Rows hold each bar's own close,
 * rate, date and time values, cut to the length of the shortest series the control holds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ValleTix.Components.Base;
using ValleTix.Controller;

namespace MelneTec
{
    class TechFunc
    {
        public static DataTable SMA(int close_day, BaseControl control, int line_type, int iVolDiv = 1, String symbol = "")
        {

            DataTable dt_SMA_data = new DataTable();
            dt_SMA_data.Columns.Add("symbol", typeof(string));
            dt_SMA_data.Columns.Add("close", typeof(double));
            dt_SMA_data.Columns.Add("rateClose", typeof(double));
            dt_SMA_data.Columns.Add("Date", typeof(int));
            dt_SMA_data.Columns.Add("Time", typeof(string));
            dt_SMA_data.Columns.Add("utcDate", typeof(int));
            dt_SMA_data.Columns.Add("utcTime", typeof(int));
            dt_SMA_data.Columns.Add("dateTime", typeof(DateTime));
            Int32 dataCount = 0;

            // A null control, or one with no series, gets back the table with its columns but no
            // rows.
            if (control == null || control.listKData.Count() == 0)
            {
                return dt_SMA_data;
            }

            int fundListMinCount = Int32.MaxValue;

            List<KData> MainData = new List<KData>();
            // Each series is read at index 0, so every series must hold at least one bar. If
            // several series share the symbol, the last one wins.
            for (int i = 0; i < control.listKData.Count(); i++)
            {
                if (control.listKData[i][0].symbol == symbol)
                {
                    MainData = control.listKData[i].ToList();
                }

                if (control.listKData[i].Count < fundListMinCount)
                {
                    fundListMinCount = control.listKData[i].Count;
                }
            }

            if (MainData.Count() > 0)
            {
                dataCount = MainData.Count();
            }
            else
            {
                // When no series matches, MainData stays empty, so the copy loop below adds no
                // rows even when TotalBarCount is nonzero.
                dataCount = control.TotalBarCount;
            }

            if (control == null || dataCount == 0)
            {
                return dt_SMA_data;
            }

            // With series of 120 and 100 bars and the 120-bar one matching, fundListMinCount is
            // 100 and 100 rows are written.
            for (int i = 0; i < fundListMinCount && i < MainData.Count; i++)
            {
                KData data = MainData[i];
                dt_SMA_data.Rows.Add(symbol, data.Close, data.RateClose, data.Date, data.Time, data.utcDate, data.utcTime, data.dateTime);
            }

            return dt_SMA_data;
        }
    }
}
