/*
 * Builds one chat bubble for the issue conversation: a type of 1 right-aligns it for the user's
 * own messages, and any other value keeps the XAML layout.
 */
using I4Framework;
using System.Windows;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>
    /// ErrorReportListMsgItem.xaml 的互動邏輯
    /// </summary>
    public partial class ErrorReportListMsgItem : UserControl
    {
        public ErrorReportListMsgItem(int type)
        {
            InitializeComponent();

            if (type == 1)
            {
                //右
                this.HorizontalAlignment = HorizontalAlignment.Right;                
            }
        }
        
    }
}
