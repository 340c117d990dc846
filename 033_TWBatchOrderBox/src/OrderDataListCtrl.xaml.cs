/*
 * Holds one tab's saved orders in a grid bound to GridData and mirrors every change of that
 * collection into the INI file. SetMainControl loads the rows first and only then hooks
 * CollectionChanged, so loading does not write back. AddOrder and ModifyOrder change the
 * collection, which triggers SaveOrderData. Picking a row hands it to MainControl.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Controls;
using I4Framework;

namespace TWBatchOrderBox
{
    /// <summary>
    /// 委託匣清單: the saved orders of one list tab, kept in the section of the tab's name in
    /// BatchOrderData.ini ("count" and one TransferToStringFormat row per index).
    /// </summary>
    public partial class OrderDataListCtrl : UserControl
    {
        /// <summary>
        /// Bound to the grid, so adding, replacing or removing an item both redraws the grid and
        /// saves the list.
        /// </summary>
        public ObservableCollection<GridOrderData> GridData = new ObservableCollection<GridOrderData>();

        private ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount> m_dicAccount;

        private MainControl MainCtrl;

        private string strTabName = "";

        public OrderDataListCtrl(ConcurrentDictionary<string, TCTradeWrapperAPILib.ADIAccount> dicAccount)
        {
            InitializeComponent();
            m_dicAccount = dicAccount;
            dataGrid.ItemsSource = GridData;
        }

        /// <summary>
        /// 設定MainControl並讀取清單
        /// </summary>
        public void SetMainControl(MainControl ctrl, string strName)
        {
            MainCtrl = ctrl;
            strTabName = strName;
            // With no "count" key the list loads empty.
            int nCount = MainControl.GetPrivateProfileInt(strTabName, "count", 0, MainCtrl.strOrderDataFilePath);
            for (int i = 0; i < nCount; i++)
            {
                StringBuilder sb = new StringBuilder(4096);
                MainControl.GetPrivateProfileString(strTabName, i.ToString(), "", sb, sb.Capacity, MainCtrl.strOrderDataFilePath);
                try
                {
                    // A row that fails to parse is logged and left out, so the next save no longer
                    // writes it.
                    GridData.Add(new GridOrderData(sb.ToString()));
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            // Hooked after loading, so the Add calls above do not trigger a save.
            GridData.CollectionChanged += (sender, e) => SaveOrderData();
        }

        public void AddOrder(OrderBoxData data, int nType)
        {
            GridData.Add(new GridOrderData(data, nType));
        }

        /// <summary>
        /// 修改選取的委託
        /// </summary>
        public void ModifyOrder(OrderBoxData data, int nType)
        {
            int nIndex = dataGrid.SelectedIndex;
            // Nothing selected means nothing to modify.
            if (nIndex < 0)
                return;
            // The replacement raises CollectionChanged, which saves the list. The selection is
            // then set back to the same index, so the modified row stays picked.
            GridData[nIndex] = new GridOrderData(data, nType);
            dataGrid.SelectedIndex = nIndex;
        }

        private void SaveOrderData()
        {
            // A renamed list is saved under the tab's new name.
            strTabName = ((Parent as TabItem)?.Header as TextBlock)?.Text ?? strTabName;
            // Count comes first, then rows 0 to Count-1 in grid order, the layout SetMainControl
            // reads back.
            MainControl.WritePrivateProfileSection(strTabName, null, MainCtrl.strOrderDataFilePath);
            MainControl.WritePrivateProfileString(strTabName, "count", GridData.Count.ToString(), MainCtrl.strOrderDataFilePath);
            for (int i = 0; i < GridData.Count; i++)
            {
                MainControl.WritePrivateProfileString(strTabName, i.ToString(), GridData[i].TransferToStringFormat(), MainCtrl.strOrderDataFilePath);
            }
        }

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected row goes to MainControl, which loads it back into the order boxes.
            if (dataGrid.SelectedItem is GridOrderData gData)
            {
                MainCtrl.SyncGridOrderData(gData);
            }
        }
    }
}
