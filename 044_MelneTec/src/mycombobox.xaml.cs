/*
 * Wraps an account combo box that lists only some of the given accounts and exposes the chosen
 * account, name and related id through public fields. setAccount fills the combo box items and
 * borkerList together, and the selection handler splits the chosen item and reads borkerList at
 * the same index, so the two lists must stay in step. A watermark text shows while nothing is
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace MelneTec
{
    /// <summary>
    /// MyCombobox.xaml 的互動邏輯
    /// </summary>
    public partial class myComboBox : UserControl
    {
        ValleTix.Controller.MainControlInterface mainControl = null;
        /// <summary>
        /// Holds the fourth field of each listed account, at the same index as its combo box item.
        /// </summary>
        List<string> borkerList = new List<string>();
        public int AccountCount = 0;

        public string m_account = "";
        public string m_borkerId = "";
        public string m_accName = "";
        
        public myComboBox()
        {
            InitializeComponent();                        
            cboAccount.SelectionChanged += new SelectionChangedEventHandler(cboOrder_SelectionChanged);            
        }

        private void cboOrder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_account = "";
            if (cboAccount.SelectedIndex == -1)
            {
                txt_watermark.Visibility = Visibility.Visible;
                return;
            }
            // Items are built as account, space, name in setAccount, so splitting on a space
            // yields the account and then the name; a name containing a space keeps only its first
            // word.
            string[] arr = cboAccount.SelectedItem.ToString().Split(' ');
            m_account = arr[0];
            m_accName = arr[1];
            m_borkerId = borkerList[cboAccount.SelectedIndex];
            txt_watermark.Visibility = Visibility.Collapsed;            
        }

        public void setMainControl(ValleTix.Controller.MainControlInterface mainCtrl)
        {
            mainControl = mainCtrl;
            cboAccount.Style = I4Framework.Func.GetResource("MelneTec.LineComboBox", null) as Style;
            txt_watermark.Text = I4Framework.Func.GetResource("MelneTec.myComboBox.k01", null).ToString();
        }

        public void setAccount(List<string> accList)
        {
            cboAccount.Items.Clear();
            borkerList.Clear();
            AccountCount = 0;
            foreach (string accStr in accList)
            {
                string[] arr = accStr.Split(',');
                // Only entries whose third comma-separated field is "2" are listed. For example,
                // "A1,Alpha,2,B9" adds the item "A1 Alpha" and puts "B9" in borkerList, while
                // "A1,Alpha,1,B9" is skipped. Each entry needs at least four fields or the
                // indexing throws.
                if (arr[2] == "2")
                {
                    string accKo = string.Format("{0} {1}", arr[0], arr[1]);
                    cboAccount.Items.Add(accKo);
                    borkerList.Add(arr[3]);
                    AccountCount++;
                }
            }
            if (cboAccount.Items.Count > 0)
            {
                txt_watermark.Text = I4Framework.Func.GetResource("MelneTec.myComboBox.k02", null).ToString();
            }
            else 
            {
                txt_watermark.Text = I4Framework.Func.GetResource("MelneTec.myComboBox.k01", null).ToString();
            }
        }
    }
}
