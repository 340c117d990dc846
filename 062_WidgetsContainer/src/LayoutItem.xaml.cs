/*
 * Code-behind for a user control that only loads its XAML content and adds no behaviour of its
 * own.
 */
using I4Framework;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using WidgetsContainer.Views;
using WPF.MDI;

namespace WidgetsContainer
{
    /// <summary>
    /// LayoutItem.xaml 的互動邏輯
    /// </summary>
    public partial class LayoutItem : UserControl
    {

        public LayoutItem()
        {
            this.InitializeComponent();
        }
    }
}
