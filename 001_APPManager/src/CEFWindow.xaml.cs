/*
 * Opens a window whose grid hosts a Chromium browser created for the given address, binds a new
 * MainViewModel and copies the main window's icon.
 */
using System;


namespace APPManager
{
    /// <summary>
    /// CEFWindow.xaml 的互動邏輯
    /// </summary>
    public partial class CEFWindow
    {
        static CEFWindow()
        {
        }
        public CEFWindow(string url)
        {
            InitializeComponent();
            this.Closed += CEFWindow_Closed;
            this.DataContext = new MainViewModel();
            grid.Children.Add(new CefSharp.Wpf.ChromiumWebBrowser { Address = url });
            // Reads Application.Current.MainWindow, so a main window must already exist when this
            // window is built.
            Icon = System.Windows.Application.Current.MainWindow.Icon;
        }

        private void CEFWindow_Closed(object sender, EventArgs e)
        {
        }
    }
}
