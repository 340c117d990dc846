/*
 * A dialog window that sets the bar period of the chart in the selected tab. Picking a type in
 * cbo_Period refills cbo_count and sets the allowed range and stored default of the day-count box,
 * and the cbo_count text gives the minute interval. OK stores the day count for that type, calls
 * ChangePeriod on the TechControl matching the selected tab and syncs the main minute combo.
 * Closing only hides the window, so one instance keeps its state and can be shown again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using ValleTix.Controller;
using static I4Framework.Define;
using I4Framework;
using Xceed.Wpf.Toolkit;

namespace MelneTec
{
    /// <summary>
    /// TechTypeControl.xaml 的互動邏輯
    /// </summary>
    public partial class TechTypeControl : Window
    {
        public ComboBox M_cboMinsType;
        private TabControl TechTab;
        /// <summary>
        /// The getter falls back to 1 when the box is empty. The setter is posted at Background
        /// priority, so right after a set the getter still returns the old value; a value above the
        /// box's Maximum at that moment is dropped, not clamped: with Maximum 60, setting 90 leaves
        /// the box unchanged.
        /// </summary>
        public int m_day_count_minK
        {
            get
            {
                return (int)(this.txt_dayCnt.Value.HasValue ? this.txt_dayCnt.Value.Value : 1);
            }
            set
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(
                  () =>
                  {
                      try
                      {
                          var max = this.txt_dayCnt.Maximum;
                          int i = value;
                          if (max >= i)
                          {
                              this.txt_dayCnt.Value = value;
                          }
                      }
                      catch (Exception err)
                      {
                          Func.SystemLogger(LogStatus.Error, this, err.StackTrace);
                      }
                  }));
            }
        }
        /// <summary>
        /// Same presets as TechPeriodControl; only the minute list is read here.
        /// </summary>
        Dictionary<int, List<int>> listMap = new Dictionary<int, List<int>>();
        public int m_minute_interval = 1;
        public int m_type = Global.K_MIN;
        public int m_default_day_count = 5;
        /// <summary>
        /// Chart controls in tab order; btn_ok_Click uses TechTab.SelectedIndex as an index into
        /// this list.
        /// </summary>
        List<TechControl> techlist = new List<TechControl>();
        public TechTypeControl(TabControl m_TechTab, List<TechControl> m_techlist, System.Windows.Controls.ComboBox cboMinsType)
        {
            InitializeComponent();
            listMap.Add(Global.K_MIN, new List<int>() { 1, 2, 3, 5, 10, 15, 30, 60 });
            listMap.Add(Global.K_TICK, new List<int>() { 1, 5, 10, 50, 100, 250, 500, 1000, 2500, 5000 });
            listMap.Add(Global.K_VOLUME, new List<int>() { 1000, 5000, 10000, 15000, 25000 });
            m_day_count_minK = Convert.ToInt32(Func.GetAppCommonProperty("mDefaultDay", "1").ToString());
            cbo_Period.SelectedIndex = 0;
            this.btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            this.btn_no.Click += new RoutedEventHandler(btn_no_Click);
            TechTab = m_TechTab;
            techlist = m_techlist;
            this.M_cboMinsType = cboMinsType;
            this.Topmost = true;
        }

        /// <summary>
        /// Index 0 gives minute bars with every minute preset and a 1 to 60 day range; 1 to 3 give
        /// day, week and month with one fixed entry, cbo_count disabled and minimums of 1, 7 and
        /// 30. The minute default goes through the deferred setter, so it lands after Maximum is
        /// already 60; the other defaults are written to the box's Text at once.
        /// </summary>
        private void cbo_Period_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cbo_count.Items.Clear();
            int index = cbo_Period.SelectedIndex;
            switch (index)
            {
                case 0:
                    m_type = Global.K_MIN;
                    foreach (int item in listMap[m_type])
                    {
                        cbo_count.Items.Add(string.Format("{0} {1}", item, Func.GetResource("MelneTec.TechTypeControl.cbo_Period.k001", "Mins")));
                    }
                    txt_dayCnt.Minimum = 1;
                    txt_dayCnt.Maximum = 60;
                    m_day_count_minK = Convert.ToInt32(Func.GetAppCommonProperty("MelneTec_m1DefaultDay", "5").ToString());
                    cbo_count.IsEnabled = true;
                    break;
                case 1:
                    m_type = Global.K_DAY;
                    txt_dayCnt.Minimum = 1;
                    txt_dayCnt.Maximum = 10000;
                    txt_dayCnt.Text = Func.GetAppCommonProperty("MelneTec_DDefaultDay", "60").ToString();
                    cbo_count.Items.Add(string.Format("{0} {1}", 1, Func.GetResource("MelneTec.TechTypeControl.cbo_Period.k002", "Day")));
                    cbo_count.IsEnabled = false;
                    break;
                case 2:
                    m_type = Global.K_WEEK;
                    txt_dayCnt.Minimum = 7;
                    txt_dayCnt.Maximum = 10000;
                    txt_dayCnt.Text = Func.GetAppCommonProperty("MelneTec_WDefaultDay", "420").ToString();
                    cbo_count.Items.Add(string.Format("{0} {1}", 1, Func.GetResource("MelneTec.TechTypeControl.cbo_Period.k003", "Week")));
                    cbo_count.IsEnabled = false;
                    break;
                case 3:
                    m_type = Global.K_MONTH;
                    txt_dayCnt.Minimum = 30;
                    txt_dayCnt.Maximum = 10000;
                    txt_dayCnt.Text = Func.GetAppCommonProperty("MelneTec_MDefaultDay", "1800").ToString();
                    cbo_count.Items.Add(string.Format("{0} {1}", 1, Func.GetResource("MelneTec.TechTypeControl.cbo_Period.k004", "Month")));
                    cbo_count.IsEnabled = false;
                    break;
                default:
                    break;
            }
            if (cbo_count.Items.Count > 0)
            {
                cbo_count.SelectedIndex = 0;
            }
        }

        private void cbo_count_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Index -1 occurs while cbo_count is cleared and refilled; nothing is parsed then.
            if (this.cbo_count.SelectedIndex == -1)
            {
                return;
            }
            // The interval comes from the first two characters of the item text: "5 Mins" gives "5
            // ", which int.TryParse accepts with its trailing space, and "15 Mins" gives 15. Other
            // types keep the previous interval.
            if (m_type == Global.K_MIN || m_type == Global.K_TICK)
            {
                int.TryParse(cbo_count.SelectedItem.ToString().Substring(0, 2), out m_minute_interval);
            }
        }

        /// <summary>
        /// The Changed message goes out first, with an empty payload. Each type then saves the
        /// current day count under its own property, so each type keeps its own default for the
        /// next time it is picked.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string SlotParam = "";
                Func.SendMessage(this, MessageType.Global, SlotParam, "MelneTec.TechTypeControl.Changed");
                switch (this.cbo_Period.SelectedIndex)
                {
                    case 0:
                        m_type = Global.K_MIN;
                        int.TryParse(cbo_count.SelectedItem.ToString().Substring(0, 2), out m_minute_interval);
                        Func.SetAppCommonProperty("MelneTec_m1DefaultDay", m_day_count_minK.ToString(), false, null);
                        break;
                    case 1:
                        m_type = Global.K_DAY;
                        Func.SetAppCommonProperty("MelneTec_DDefaultDay", m_day_count_minK.ToString(), false, null);
                        break;
                    case 2:
                        m_type = Global.K_WEEK;
                        Func.SetAppCommonProperty("MelneTec_WDefaultDay", m_day_count_minK.ToString(), false, null);
                        break;
                    case 3:
                        m_type = Global.K_MONTH;
                        Func.SetAppCommonProperty("MelneTec_MDefaultDay", m_day_count_minK.ToString(), false, null);
                        break;
                    default:
                        break;
                }


                // The period is applied only when the selected tab index is valid for techlist;
                // otherwise the choice is only saved.
                if (TechTab.SelectedIndex >= 0 && TechTab.Items.Count > 0 && techlist.Count > 0 && TechTab.SelectedIndex < techlist.Count)
                {
                    techlist[TechTab.SelectedIndex].ChangePeriod(m_type, m_minute_interval, m_day_count_minK, true);
                }

                // Minute bars select the interval's position in this list, so 15 gives index 5;
                // other types select minList.Count (8) plus m_type. An interval not in the list
                // makes IndexOf return -1, which clears the combo's selection.
                List<int> minList = new List<int>() { 1, 2, 3, 5, 10, 15, 30, 60 };
                if (m_type == Global.K_MIN)
                {
                    M_cboMinsType.SelectedIndex = minList.IndexOf(m_minute_interval);
                }
                else
                {
                    M_cboMinsType.SelectedIndex = minList.Count + m_type;
                }
                this.Close();
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.Error, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// The template's close button gets the same handler as the cancel button, and its title
        /// bar drags the window; a part the template lacks is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button Close = this.GetTemplateChild("PART_Close") as Button;
            if (Close != null)
            {
                Close.Click += new RoutedEventHandler(btn_no_Click);
            }
            Border titleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Every close is cancelled and the window hidden instead, so Close in the button handlers
        /// only hides it and the instance keeps its selections.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            this.Visibility = Visibility.Hidden;
        }
    }
}
