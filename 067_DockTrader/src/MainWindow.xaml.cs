using System.Windows;
using I4Framework;

namespace DockTrader
{
    /// <summary>The dock's main window: 013's title bar pieces over its docking workspace.</summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // The pieces and the widgets of the restored layout read the main window as they are built.
            Prop.MainWindow = this;
            InitializeComponent();
            appManagerMenu.UserControl1 = workspace;
        }
    }
}
