using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Media;
using System.Threading;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.Common;
using TCoreAPI;
using System.Xml.Serialization;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Interop;
using ValleTix.DrawLine;
using ValleTix.Components.Base;
using System.Windows.Media.Effects;
using System.Runtime.InteropServices.ComTypes;
using GarviRex;
using ValleTix.Controller;
using ValleTix.Components;
using static I4Framework.Define;


namespace ValleTix.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        private static bool m_isSettingSaved = false;




        public static int m_nRecoveringHashCode = 0;
        public static List<int> m_listRecoveringHashCode = new List<int>();

        
        public static bool m_bQuoteAPIJobRunning = false;
        public static bool m_bQuoteAPIRecovering = false;

        private static Mutex m_writeFileMutex = new Mutex();

        private void TimerDoQuoteAPIJob(object sender, EventArgs e) {
            SystemLogger(Define.LogStatus.Record, this, "TimerDoQuoteAPIJob:" + m_Name + ":"+ m_nRecoveringHashCode);
            // m_nRecoveringHashCode is static and shared by every chart. Only the instance that
            // claimed it, or any instance while it is 0, runs the job. The others leave their
            // timer running and retry on the next tick.
            if (m_nRecoveringHashCode == this.GetHashCode() || m_nRecoveringHashCode == 0)
            {
                // Claims the job for this instance by its hash code, so other charts stay out
                // until the claim is cleared.
                if (m_nRecoveringHashCode == 0) {
                    m_nRecoveringHashCode = this.GetHashCode();
                }
                m_timerRecoverData.Stop();
                DoQuoteAPIJob();
            }
        }

        private void TimerChangeSymbol(object sender, EventArgs e) {
            SystemLogger(Define.LogStatus.Record, this, "TimerChangeSymbol:" + m_Name + ":" + m_symbol_temp);
            // Stops the timer before loading, so the symbol switch runs once per start and clears
            // the pending flag.
            m_timerChangeSymbol.Stop();
            m_bTimerChangeSymbol = false;
            TC_GetKData(m_symbol_temp, m_start_date_k, m_viewDays, m_type, m_shift, m_minute_interval, m_day_count_minK, m_IscboMins);
        }

       

        #region "設定模式"

        /// <summary>
        /// Rescales each symbol's closes to a common base: the first bar with a nonzero Close
        /// becomes 100 and later bars are Close / base * 100, rounded to 2 places. For example,
        /// with a base close of 250, a close of 275 gives 110.00.
        /// </summary>
        public void CalculationRateClose()
        {
            for (int i = 0; i < allDrawDataList.Count; i++)
            {
                int index = 0;
                Int64 data_Close = 0;
                // Leading bars with a zero Close get RateClose 0. If every Close is zero, index
                // ends at Count and the second loop never runs.
                for (; index < allDrawDataList[i].Count; index++)
                {
                    KData data = allDrawDataList[i][index];
                    data_Close = allDrawDataList[i][index].Close;
                    if (data_Close == 0)
                    {
                        data.RateClose = 0;
                        continue;
                    }
                    else
                    {
                        data.RateClose = 100;
                        break;
                    }
                }
                // Starts at the base bar itself, because the break above does not advance index,
                // so the base bar is written again here.
                for (; index < allDrawDataList[i].Count; index++)
                {
                    KData data = allDrawDataList[i][index];
                    // A bar with a non-positive High, Open or Low keeps the previous bar's rate,
                    // so gaps draw flat instead of dropping.
                    if ((data.High <= 0 || data.Open <= 0 || data.Low <= 0) && index - 1 >= 0)
                    {
                        data.RateClose = allDrawDataList[i][index - 1].RateClose;
                    }
                    else
                    {
                        data.RateClose = Math.Round(
                            (Convert.ToDouble(data.Close) / Convert.ToDouble(data_Close)) * 100, 2);
                    }
                    // Stores a clone in place of the bar, so the list holds a new object rather
                    // than the one read above.
                    allDrawDataList[i][index] = data.Clone();
                }
            }
        }

        public void TC_RemoveSymbol(string symbol)
        {
            // symbolList and the per-symbol lists below are parallel and share one index. Each
            // must lose the same position, or later symbols would pair with the wrong data.
            lock (allDataList)
            {
                // An unknown symbol or an empty list returns without changing anything.
                if (symbolList.Count() == 0) { return; }

                int i;
                for (i = 0; i < symbolList.Count; i++)
                {
                    if (symbolList[i] == symbol)
                    {
                        break;
                    }
                }
                if (i >= symbolList.Count)
                {
                    return;
                }
                symbolList.RemoveAt(i);
                symbolForiOpeniCloseTimeList.RemoveAt(i);
                allDataList.RemoveAt(i);
                oriAllDataList.RemoveAt(i);
                // With no symbols left, the date range resets to the default DateTime.
                if (oriAllDataList.Count == 0)
                {
                    startDt = new DateTime();
                    endDt = new DateTime();
                }
                else
                {
                    //取最小最大時間
                    startDt = oriAllDataList.Min(x => x.Min(d => d.dateTime));
                    endDt = oriAllDataList.Max(x => x.Max(d => d.dateTime));
                }
                m_iOpenTimeList.RemoveAt(i);
                m_iCloseTimeList.RemoveAt(i);
                m_iOpenTimeSpeList.RemoveAt(i);
                m_iCloseTimeSpeList.RemoveAt(i);
                allDrawDataList.RemoveAt(i);
                // Rebuilds the combined data before the tech controls drop the symbol, so they
                // work from the reduced set.
                CombineData("");

                foreach (BaseControl bCon in techList)
                {
                    // Background and Foundation are skipped and are never asked to remove a
                    // symbol.
                    if (bCon is Background || bCon is Foundation) { continue; }
                    bCon.RemoveSymbol(symbol);
                }
                //有數列才Set
                if (symbolList.Count() == 0) { return; }
                SetViewIndex();
                GetViewMaxMin();
                SendListCount();

                SystemLogger(Define.LogStatus.Record, this, "RemoveSymbol:" + m_symbol);
                SetTechData(true);
                DrawTechs(true, true, null);
            }
        }
        #endregion

        /// <summary>
        /// Walks up the visual tree recursively and matches the parent by its full type name
        /// string. It returns null at the root.
        /// </summary>
        public static DependencyObject FindParentUserControl1(DependencyObject child)
        {
            //We use VisualTreeHelper to get the parent of the visual
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            //We've reached the end of the tree
            if (parent == null) return null;
            //Check if the parent matches the type we're looking for
            if (parent.GetType().ToString() == "MelneTec.UserControl1")
                return parent;
            else
                return FindParentUserControl1(parent);
        }

        public struct QuoteDataSync
        {
            public int SecurityType;
            public int DataType;
            public Object QuoteData;
            public String bstrModifiedFields;
        }
    }
}
