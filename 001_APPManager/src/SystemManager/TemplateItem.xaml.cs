/*
 * Combo box entry for one saved Greeks configuration, keyed by a guid that names its INI section.
 */
using I4Framework;
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TemplateItem.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateItem : UserControl
    {
        ComboBox parent;

        string guid = "";
        public TemplateItem(ComboBox comboBox, string guid)
        {
            InitializeComponent();

            parent = comboBox;

            this.guid = guid;
        }

        /// <summary>
        /// Removing the entry and its section together keeps the list and the Greeks file matching;
        /// the null key is what clears the section.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            parent.Items.Remove(this);
            //在Greeks设定文件里删除配置节
            TCoreAPI.Util.WriteString(guid, null, null, GreeksSettingWindow2.greeksFile);
        }
    }
}
