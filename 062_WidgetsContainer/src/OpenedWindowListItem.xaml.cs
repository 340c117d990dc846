/*
 * Shows one window title as a list row, and keeps the delete and rename buttons only for rows that
 * stand for a child window.
 */
using System.Windows;
using System.Windows.Controls;

namespace WidgetsContainer
{
    /// <summary>
    /// OpenedWindowListItem.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class OpenedWindowListItem : UserControl
    {
        
        private bool IsChild = false;
        string Title = "";
        string Pid = "";
        /// <summary>
        /// title becomes the row text; isChild is read later, on Loaded, to decide whether the
        /// buttons stay.
        /// </summary>
        public OpenedWindowListItem(string title, bool isChild, string pid, bool showDefultButton = true)
        {
            InitializeComponent();
            Title = title;
            Pid = pid;
            this.IsChild = isChild;
            this.text_name.Text = Title;
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {

        }


        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Rows that are not child windows have both buttons taken out of the grid, not just
            // hidden.
            if (this.IsChild == false)
            {
                this.grid.Children.Remove(this.btn_delete);
                this.grid.Children.Remove(this.btn_rename);
            }
        }

        private void btn_rename_Click(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
