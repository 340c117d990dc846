using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using APPManager;
using I4Framework;
using Prism.Regions;
using static I4Framework.Define;

namespace Shell
{
    /// <summary>
    /// The start: the main window as Prop.MainWindow, the content in its frame (the app manager,
    /// told ComponentsReady before it is built, then MainWindowReady and, at the first activation,
    /// MainWindowActived; or the workspace), then the framework's I4_SystemReady (the quote, order and Greeks services
    /// connect on it).
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The workspace app's id (the app manager starts it as "Master2", and its windows start
        /// this program again): its content is the Prism host's WidgetsContainerControl region.
        /// Under any other AppID (the start's app argument, else I4Framework.ini) the program is the
        /// app manager (001).
        /// </summary>
        const string WorkspaceAppID = "Master2";

        bool appManager, actived;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The program works in its own folder, as the app manager starts its apps (012 takes the
            // install's folders from the working directory, three levels up).
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            // The watch lists are converted from Big5 once (060).
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Prop.CommandLineArguments = e.Args;
            // The app manager's start of an app (ExecuteApp: "[TCSystemName] <appId>,<serviceKey>,...
            // <uid> <layout>", the system name may be empty) names the app in the first argument that
            // holds a comma, its first field; a start with one argument or none keeps the ini's AppID.
            string appArgument = e.Args.Length > 1 ? Array.Find(e.Args, a => a.Contains(',')) : null;
            if (appArgument != null) Prop.AppID = appArgument.Split(',')[0];
            // The brokers' error texts (010), which the order reports show for an error code.
            new ReadINI.ErrCode();

            var window = new MainWindow();
            MainWindow = window;
            Prop.MainWindow = window;
            window.Activated += MainWindow_Activated;

            if (Prop.AppID == WorkspaceAppID)
            {
                PrismHost.Run();
                var region = new ContentControl();
                RegionManager.SetRegionName(region, "WidgetsContainerControl");
                window.main_frame.Content = region;
                Prop.MainPage = region.Content as FrameworkElement;
            }
            else
            {
                appManager = true;
                // Only the app manager's own close button (TCM_MainWindowClose, its exit path) shows;
                // the shell's is the workspace's.
                window.I4F_MainWindowClose.Visibility = Visibility.Collapsed;
                // ComponentsReady sets the product line, version type and theme the content's
                // pages, tray menu and status bar read as they are built.
                MainContent.I4EventInitialize(new I4EventArgs(Status.ComponentsReady));
                var content = new MainContent();
                window.main_frame.Content = content;
                Prop.MainPage = content;
                // The app manager keeps the window hidden here (IsShowMainWindow) until sign-in.
                MainContent.I4EventInitialize(new I4EventArgs(Status.MainWindowReady));
            }

            if (Prop.IsShowMainWindow)
                window.Show();
        }

        void MainWindow_Activated(object sender, EventArgs e)
        {
            if (actived) return;
            actived = true;
            if (appManager)
                MainContent.I4EventInitialize(new I4EventArgs(Status.MainWindowActived));
            Func.SendMessage(this, MessageType.SYSTEM, null, "I4_SystemReady");
        }
    }
}
