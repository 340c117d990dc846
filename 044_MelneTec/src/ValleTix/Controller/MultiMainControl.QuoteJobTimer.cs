/*
 * Lets one chart instance at a time run the quote API job. The static m_nRecoveringHashCode holds
 * the hash code of the instance that has claimed the job, with 0 meaning free. The timer handler
 * lets that instance, or any instance when the slot is free, claim it, stop its recovery timer and
 * run DoQuoteAPIJob.
 */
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
using MelneTec.ValleTix.DrawLine;
using MelneTec.ValleTix.Components.Base;
using System.Windows.Media.Effects;
using System.Runtime.InteropServices.ComTypes;
using GarviRex;
using MelneTec.ValleTix.Controller;
using MelneTec.ValleTix.Components;
using static I4Framework.Define;


namespace MelneTec.ValleTix.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        private static bool m_isSettingSaved = false;

        public static int m_nRecoveringHashCode = 0;
        public static List<int> m_listRecoveringHashCode = new List<int>();

        private static Mutex m_writeFileMutex = new Mutex();

        private void TimerDoQuoteAPIJob(object sender, EventArgs e) {
            SystemLogger(Define.LogStatus.Record, this, "TimerDoQuoteAPIJob:" + m_Name + ":"+ m_nRecoveringHashCode);
            // While another instance holds the slot, this tick does nothing and the timer keeps
            // running, so it tries again on the next tick.
            if (m_nRecoveringHashCode == this.GetHashCode() || m_nRecoveringHashCode == 0)
            {
                if (m_nRecoveringHashCode == 0) {
                    m_nRecoveringHashCode = this.GetHashCode();
                }
                // Stopped before the job runs, so the same instance does not start it again on its
                // next tick.
                m_timerRecoverData.Stop();
                DoQuoteAPIJob();
            }
        }
    }
}
