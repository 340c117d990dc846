/*
 * WPF popup that shows a caller-supplied element inside main_grid, where changeContent swaps in
 * new content and TC_Clear empties the grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ValleTix.Container
{
    /// <summary>
    /// myPopup.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class myPopup : Popup
    {
        public int m_type = -1;
        public UserControl m_parent;
        public int m_linetype;
        public myPopup()
        {
            // Builds the XAML tree and assigns main_grid, so the other methods depend on this
            // running first.
            InitializeComponent();
        }

        public void changeContent(UIElement uc)
        {
            // Clearing first makes the new element replace earlier content instead of stacking
            // beside it.
            this.main_grid.Children.Clear();
            this.main_grid.Children.Add(uc);
        }

        public void TC_Clear()
        {
            this.main_grid.Children.Clear();
        }
    }
}
