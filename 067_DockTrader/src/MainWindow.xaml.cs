using System;
using System.Windows;
using I4Framework;

namespace DockTrader
{
    /// <summary>The dock's main window: 013's title bar pieces over its docking workspace.</summary>
    public partial class MainWindow : Window
    {
        private bool minimized;

        public MainWindow()
        {
            // The pieces and the widgets of the restored layout read the main window as they are built.
            Prop.MainWindow = this;
            InitializeComponent();
            appManagerMenu.UserControl1 = workspace;
            StateChanged += MainWindow_StateChanged;
        }

        /// <summary>
        /// The widgets of the workspace's layout pause while the dock is minimized and resume when it
        /// is restored: DockTrader_Invisible / DockTrader_Visible with the layout name they compare.
        /// </summary>
        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            if ((WindowState == WindowState.Minimized) == minimized) return;
            minimized = !minimized;
            Func.SendMessage(this, Define.MessageType.NORMAL_DATA, workspace.LayoutName, minimized ? "DockTrader_Invisible" : "DockTrader_Visible");
        }
    }
}
