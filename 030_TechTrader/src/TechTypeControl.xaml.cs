/*
 * Keeps a chart's bar type, minute interval and day count in public fields as the user changes two
 * combo boxes. The period box maps its index to a bar type and, on each change, resets the day
 * count to a stored default for that type. The interval box maps its index through minsList to a
 * number of minutes.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using I4Framework;
using ValleTix.Components;

namespace TechTrader
{
    /// <summary>
    /// Period part of the product picker: bar type (minute, day, week, month), minute interval
    /// and the number of days to load.
    /// </summary>
    public partial class TechTypeControl : UserControl
    {
        /// <summary>
        /// Items of cbo_count, in this order, so a selected index maps straight back to its minute
        /// count: index 3 gives 5.
        /// </summary>
        private static readonly List<int> minsList = new List<int> { 1, 2, 3, 5, 10, 15, 30, 60 };
        public int m_type = (int)TimePeriodType.MINUTE;
        public int m_minute_interval = 1;
        /// <summary>
        /// An empty day-count box reads as 1.
        /// </summary>
        public int m_day_count_minK { get { return txt_dayCnt.Value ?? 1; } set { txt_dayCnt.Value = value; } }

        public TechTypeControl()
        {
            InitializeComponent();
            cbo_Period.Items.Add(Func.GetResource("TechTrader.k17", "Mins").ToString());
            cbo_Period.Items.Add(Func.GetResource("TechTrader.k18", "Day").ToString());
            cbo_Period.Items.Add(Func.GetResource("TechApp.UserControl1.k04", "Week").ToString());
            cbo_Period.Items.Add(Func.GetResource("TechApp.UserControl1.k05", "Month").ToString());
            foreach (int interval in minsList)
                cbo_count.Items.Add(interval.ToString());
            // Selecting index 0 leaves the control on 1-minute bars, matching the field defaults
            // above.
            cbo_Period.SelectedIndex = 0;
            cbo_count.SelectedIndex = 0;
        }

        private void cbo_Period_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is minutes; 1 to 3 are day, week and month, the bar types 0 to 2.
            m_type = cbo_Period.SelectedIndex == 0 ? (int)TimePeriodType.MINUTE : cbo_Period.SelectedIndex - 1;
            // Only minute bars use the interval, so the interval box is disabled for day, week and
            // month.
            cbo_count.IsEnabled = m_type == (int)TimePeriodType.MINUTE;
            // Picking Week (index 2) gives m_type 1 and a day count from DDefaultDay (365 when
            // unset), while minutes read mDefaultDay (5 when unset). int.Parse throws if the
            // stored value is not a whole number.
            txt_dayCnt.Value = int.Parse(m_type == (int)TimePeriodType.MINUTE ? Func.GetAppCommonProperty("mDefaultDay", "5").ToString() : Func.GetAppCommonProperty("DDefaultDay", "365").ToString());
        }

        private void cbo_count_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 while nothing is selected, and the last interval is kept then.
            if (cbo_count.SelectedIndex >= 0)
                m_minute_interval = minsList[cbo_count.SelectedIndex];
        }
    }
}
