using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using Prism.Regions;
using static I4Framework.Define;

namespace Shell
{
    /// <summary>
    /// The start: the main window as Prop.MainWindow, the content in its frame, then, once the
    /// window is first activated, the framework's I4_SystemReady (the quote, order and Greeks
    /// services connect on it).
    /// </summary>
    public partial class App : Application
    {
        bool actived;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The watch lists are converted from Big5 once (060).
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Prop.CommandLineArguments = e.Args;

            var window = new MainWindow();
            MainWindow = window;
            Prop.MainWindow = window;
            window.Activated += MainWindow_Activated;

            // The app manager (001's MainContent) joins here once it compiles.
            PrismHost.Run();
            var region = new ContentControl();
            RegionManager.SetRegionName(region, "WidgetsContainerControl");
            window.main_frame.Content = region;
            Prop.MainPage = region.Content as FrameworkElement;

            if (Prop.IsShowMainWindow)
                window.Show();
        }

        void MainWindow_Activated(object sender, EventArgs e)
        {
            if (actived) return;
            actived = true;
            Func.SendMessage(this, MessageType.SYSTEM, null, "I4_SystemReady");
        }
    }
}
