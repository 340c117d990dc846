/*
 * Hosts the detail view in a window that takes the main window's icon. When the window closes, it
 * clears its owner's window reference and resets showDetailType to zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Order
{
    /// <summary>
    /// ClosedPositionDetailWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ClosedPositionDetailWindow : Window
    {
        public ClosedPosition parent = null;

        public ClosedPositionDetailWindow()
        {
            InitializeComponent();

            Icon = Application.Current.MainWindow.Icon;

            Closed += new EventHandler(ClosedPositionDetailWindow_Closed);
        }

        void ClosedPositionDetailWindow_Closed(object sender, EventArgs e)
        {
            // parent must be assigned before the window closes.
            parent.detail_win = null;
            parent.showDetailType = 0;
        }
    }
}
