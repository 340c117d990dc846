/*
 * Wraps an account combo box that shows a watermark prompt while nothing is selected. setAccount
 * fills the box from comma-separated account records and keeps a parallel list of broker IDs at
 * matching indexes. The selection handler splits the chosen entry back into account and name, then
 * takes the broker ID by the same index. setMainControl applies the combo box style and the first
 * watermark text from resources.
 */
using System.Windows.Controls;
using System.Collections.Generic;
using I4Framework;
using ValleTix.Controller;
using System.Windows;

namespace TechTrader
{
    /// <summary>
    /// myComboBox.xaml 的互動邏輯
    /// </summary>
    public partial class myComboBox : UserControl
    {
        /// <summary>
        /// Broker IDs in the same order as cboAccount.Items; entry i uses broker ID i.
        /// </summary>
        private List<string> borkerList = new List<string>();
        public int AccountCount = 0;
        public string m_account = "";
        public string m_borkerId = "";
        public string m_accName = "";
        private MainControlInterface mainControl;
        public myComboBox()
        {
            InitializeComponent();
            this.cboAccount.SelectionChanged += new SelectionChangedEventHandler(cboOrder_SelectionChanged);
        }

        /// <summary>
        /// Entries are built as account + space + name, so a split on spaces gives the account at
        /// [0] and the name at [1]. For example, "A001 Main" gives m_account "A001" and m_accName
        /// "Main". On deselection only m_account is cleared; m_accName and m_borkerId keep their
        /// last values.
        /// </summary>
        void cboOrder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_account = "";
            if (cboAccount.SelectedIndex == -1)
            {
                txt_watermark.Visibility = Visibility.Visible;
                return;
            }
            string[] s = cboAccount.SelectedItem.ToString().Split(' ');
            m_account = s[0];
            m_accName = s[1];
            m_borkerId = borkerList[cboAccount.SelectedIndex];
            txt_watermark.Visibility = Visibility.Collapsed;                       
        }

        public void setMainControl(MainControlInterface mainCtrl)
        {
            mainControl = mainCtrl;
            this.cboAccount.Style = Func.GetResource("TechTrader.LineComboBox") as System.Windows.Style;

            this.txt_watermark.Text = Func.GetResource("TechTrader.k47").ToString();
        }
        public void setAccount(List<string> accList)
        {
            this.cboAccount.Items.Clear();
            this.borkerList.Clear();
            AccountCount = 0;
            foreach (string s in accList)
            {
                // Each record is split on commas and kept only when field [2] is "2". Field [0]
                // becomes the account, [1] the name, and [3] the broker ID. For example,
                // "A001,Main,2,B7" adds "A001 Main" with broker B7.
                string[] txt = s.Split(',');
                if (txt[2] == "2")
                {
                    string bk = string.Format("{0} {1}", txt[0], txt[1]);
                    this.cboAccount.Items.Add(bk);
                    this.borkerList.Add(txt[3]);
                    AccountCount++;
                }
            }
            // The watermark text changes between two resource strings depending on whether any
            // entry was added.
            if (this.cboAccount.Items.Count > 0)
            {
                this.txt_watermark.Text = Func.GetResource("TechTrader.k25").ToString();
            }
            else
            {
                this.txt_watermark.Text = Func.GetResource("TechTrader.k47").ToString();
            }

        }
    }
}
