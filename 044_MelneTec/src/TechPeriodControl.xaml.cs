/*
 * Shows the preset periods for one bar type as a read-only list: a DataTable bound to m_list is
 * refilled from listMap on each load and emptied on unload. The current interval is selected only
 * when the list's type m_type equals the active type m_TechType.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using I4Framework;
using static I4Framework.Define;
using ValleTix.Controller;

namespace MelneTec
{
    /// <summary>
    /// TechPeriodControl.xaml 的互動邏輯
    /// </summary>
    public partial class TechPeriodControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Backing table; its default view is the list's items source, with new, edit, delete and
        /// default sort disabled so the list only displays rows.
        /// </summary>
        private DataTable list_db;
        public UserControl m_parent = null;
        public int m_type = 4;
        public int m_minute_interval = 1;

        public int m_TechType = 4;
        /// <summary>
        /// Only the minute, tick and volume types have presets, so m_type must be one of them when
        /// the control loads.
        /// </summary>
        Dictionary<int, List<int>> listMap = new Dictionary<int, List<int>>();
        string strType = "";

        public TechPeriodControl()
        {
            InitializeComponent();
            list_db = new System.Data.DataTable("PeriodDATA");
            list_db.Columns.Add("RowTitle", typeof(System.String));
            list_db.Columns.Add("PERIOD", typeof(int));
            list_db.Columns.Add("NAME", typeof(System.String));
            list_db.DefaultView.AllowDelete = false;
            list_db.DefaultView.AllowEdit = false;
            list_db.DefaultView.AllowNew = false;
            list_db.DefaultView.ApplyDefaultSort = false;
            m_list.ItemsSource = list_db.DefaultView;
            listMap.Add(Global.K_MIN, new List<int>() { 1, 2, 3, 5, 10, 15, 30, 60 });
            listMap.Add(Global.K_TICK, new List<int>() { 1, 5, 10, 50, 100, 250, 500, 1000, 2500, 5000 });
            listMap.Add(Global.K_VOLUME, new List<int>() { 1000, 5000, 10000, 15000, 25000 });
            this.Loaded += TechPeriodControl_Loaded;
            this.Unloaded += TechPeriodControl_Unloaded;
        }

        void TechPeriodControl_Loaded(object sender, RoutedEventArgs e)
        {
            switch (m_type)
            {
                case Global.K_MIN:
                    strType = Func.GetResource("MelneTec.TechPeriodControl.k01", "Mins").ToString();
                    break;
                case Global.K_TICK:
                    strType = "Tick";
                    break;
                case Global.K_VOLUME:
                    strType = Func.GetResource("MelneTec.TechPeriodControl.k02", "Qty").ToString();
                    break;
            }

            setListContent();

            if (m_type == m_TechType)
            {
                m_list.SelectedValue = m_minute_interval;
            }
            else
            {
                m_list.SelectedIndex = -1;
            }
        }

        void TechPeriodControl_Unloaded(object sender, RoutedEventArgs e)
        {
            list_db.Clear();
        }

        /// <summary>
        /// The rows are rebuilt from scratch: each is added with only RowTitle "" and then filled
        /// by index, which lines up because the table was cleared first. With minute type and unit
        /// "Mins", 5 becomes PERIOD 5 and NAME "5 Mins".
        /// </summary>
        private void setListContent()
        {
            list_db.Clear();
            int index = 0;
            foreach (int item in listMap[m_type])
            {
                list_db.Rows.Add("");
                list_db.Rows[index]["PERIOD"] = item;
                list_db.Rows[index]["NAME"] = string.Format("{0} {1}", item, strType);
                index += 1;
            }
        }
    }
}
