using System.Text;
using System.Windows;

namespace DockTrader
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The watch lists are converted from Big5 once (013 TitleBarQuote, 060).
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            I4Framework.Prop.CommandLineArguments = e.Args;
            // The brokers' error texts (010), which the order reports show for an error code.
            new ReadINI.ErrCode();
            // The user's folder, which the widgets copy their starting files into (046's watch list).
            System.IO.Directory.CreateDirectory(I4Framework.Prop.AppUsersRootPath);
            base.OnStartup(e);
        }
    }
}
