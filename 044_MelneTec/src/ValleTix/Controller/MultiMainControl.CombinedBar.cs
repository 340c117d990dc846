/*
 * Merges two price bars into one combined bar for the multi-instrument chart. Timestamps come from
 * the first bar, volumes are summed, and the open, high, low and close are computed from both bars
 * through a formula.
 */
using I4Framework;
using I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Controls;

namespace MelneTec.ValleTix.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {


        /// <summary>
        /// The result copies only the timestamp fields, the volume fields and the price fields; any
        /// other KData fields keep whatever the new instance starts with.
        /// </summary>
        private KData setMuiltiData(KData data1, KData data2)
        {
            KData New_Data = new KData();

            New_Data.utcDate = data1.utcDate;
            New_Data.utcTime = data1.utcTime;
            New_Data.Date = data1.Date;
            New_Data.Time = data1.Time;
            // Each volume field adds the matching fields of both bars, with no weighting applied.
            New_Data.Volume = data1.Volume + data2.Volume;
            New_Data.todayVolume = data1.todayVolume + data2.todayVolume;
            New_Data.UnchVolume = data1.UnchVolume + data2.UnchVolume;

            if (!string.IsNullOrWhiteSpace(sRealDecimal))
            {
                string myfml = Formula;
                // This counts the digits after the point, so "0.01" gives 2 and keeps it. "100.5"
                // gives 1, since 1 < 5 - 2. With no point, IndexOf returns -1, so the result
                // equals the length and this test leaves it unchanged.
                int decDigits = this.sRealDecimal.Length - this.sRealDecimal.IndexOf(".") - 1;
                if (decDigits < this.sRealDecimal.Length - 2)
                {
                    decDigits = 1;
                }
                
                // Each price is multiplied by its own factor, m_NumVal1 or m_NumVal2, before
                // Formula combines the two.
                New_Data.Open = (long)Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByQuavevia.FormulaTool", myfml, (m_NumVal1 * data1.Open * 1.0), (m_NumVal2 * data2.Open * 1.0)), decDigits, MidpointRounding.AwayFromZero);
                New_Data.High = (long)Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByQuavevia.FormulaTool", myfml, (m_NumVal1 * data1.High * 1.0), (m_NumVal2 * data2.High * 1.0)), decDigits, MidpointRounding.AwayFromZero);
                New_Data.Low = (long)Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByQuavevia.FormulaTool", myfml, (m_NumVal1 * data1.Low * 1.0), (m_NumVal2 * data2.Low * 1.0)), decDigits, MidpointRounding.AwayFromZero);
                New_Data.Close = (long)Math.Round(formulaTool.Calculate("DradaRen.AlgoStars.ByQuavevia.FormulaTool", myfml, (m_NumVal1 * data1.Close * 1.0), (m_NumVal2 * data2.Close * 1.0)), decDigits, MidpointRounding.AwayFromZero);
            }

            // High is raised to the largest of open, close and low.
            if (New_Data.High < New_Data.Open)
                New_Data.High = New_Data.Open;
            if (New_Data.High < New_Data.Close)
                New_Data.High = New_Data.Close;
            if (New_Data.High < New_Data.Low)
                New_Data.High = New_Data.Low;

            // Low is then lowered to the smallest of open, close and high.
            if (New_Data.Low > New_Data.Open)
                New_Data.Low = New_Data.Open;
            if (New_Data.Low > New_Data.Close)
                New_Data.Low = New_Data.Close;
            if (New_Data.Low > New_Data.High)
                New_Data.Low = New_Data.High;

            return New_Data;
        }
    }
}
