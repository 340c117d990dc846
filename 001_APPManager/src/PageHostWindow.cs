using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// A window the floating layout (postfix 4) shows one of MainContent's pages in (Context).
    /// Closing only hides it, so the page and the window are shown again as they were.
    /// </summary>
    public class PageHostWindow : Window
    {
        public readonly ContentControl Context = new ContentControl();

        public PageHostWindow(string title, object page = null, double width = 800, double height = 600)
        {
            Title = title;
            Width = width;
            Height = height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Common.SetRenderModeSoftwareOnly(this);
            if (Prop.MainWindow != null && Prop.MainWindow.IsLoaded) Icon = Prop.MainWindow.Icon;
            if (MainContent.AppExtendedResources == "Dark") Style = Func.GetResource("BlackWindow") as Style;
            Context.Content = page;
            Content = Context;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (MainContent.IsShutingDown) return;
            e.Cancel = true;
            Hide();
        }

        /// <summary>
        /// A shared page (such as the help page, page6) about to be shown in a host: it is first
        /// taken out of the host that holds it, since an element has one parent at a time.
        /// </summary>
        public static T TakePage<T>(T page) where T : FrameworkElement
        {
            switch (page?.Parent)
            {
                case Border border: border.Child = null; break;
                case ContentControl host: host.Content = null; break;
                case Panel panel: panel.Children.Remove(page); break;
            }
            return page;
        }
    }

    /// <summary>The app store (list, app info and app management pages) of the floating layout.</summary>
    public class AppStoreWindow : PageHostWindow
    {
        public AppStoreWindow() : base((string)Func.GetResource("APPM.k804", "Apps management").ToString()) { }
    }

    /// <summary>The quote accounts page (MainContent.page4) in its window.</summary>
    public class QuoteAccountWindow : PageHostWindow
    {
        public QuoteAccountWindow() : base((string)Func.GetResource("APPM.k805", "Quote service").ToString(), MainContent.page4) { }
    }

    /// <summary>The system settings page (MainContent.page5) in its window.</summary>
    public class SettingWindow : PageHostWindow
    {
        public SettingWindow() : base((string)Func.GetResource("APPM.k803", "Settings").ToString(), MainContent.page5) { }
    }

    /// <summary>
    /// All settings in one window: section 1 trade accounts (page3), 2 system settings (page5),
    /// 3 account groups (page10), 4 help (page6), chosen from the buttons on its left.
    /// </summary>
    public class AllSettingWindow : PageHostWindow
    {
        public AllSettingWindow() : base((string)Func.GetResource("APPM.k803", "Settings").ToString())
        {
            StackPanel sections = new StackPanel { Width = 160 };
            string[] names = { "APPM.k806|Account management", "APPM.k803|Settings", "APPM.TradeAccountGroup|Account Groups", "APPM.k3204|Help" };
            for (int i = 0; i < names.Length; i++)
            {
                int section = i + 1;
                string[] key = names[i].Split('|');
                Button button = new Button { Content = Func.GetResource(key[0], key[1]).ToString(), Height = 40 };
                button.Click += (s, e) => ChangeSettingSection(section);
                sections.Children.Add(button);
            }
            DockPanel dock = new DockPanel();
            DockPanel.SetDock(sections, Dock.Left);
            Content = null;
            dock.Children.Add(sections);
            dock.Children.Add(Context);
            Content = dock;
        }

        public void ChangeSettingSection(int section)
        {
            switch (section)
            {
                case 1: Context.Content = TakePage(MainContent.page3); break;
                case 3: Context.Content = TakePage(MainContent.page10); break;
                case 4: Context.Content = TakePage(MainContent.page6); break;
                default: Context.Content = TakePage(MainContent.page5); break;
            }
        }
    }

    /// <summary>The quote accounts page: the quote connection's state and the account rows (stackPanel1), emptied at logout.</summary>
    public class QuoteAccountEX : UserControl
    {
        private static QuoteAccountEX self;
        public readonly StackPanel stackPanel1 = new StackPanel();
        private readonly TextBlock text_status = new TextBlock { Margin = new Thickness(8) };

        public QuoteAccountEX()
        {
            self = this;
            DockPanel dock = new DockPanel();
            DockPanel.SetDock(text_status, Dock.Top);
            dock.Children.Add(text_status);
            dock.Children.Add(new ScrollViewer { Content = stackPanel1, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = dock;
            UpdateConnectQuoteStatus();
        }

        /// <summary>Shows whether the quote client is connected to the core.</summary>
        public static void UpdateConnectQuoteStatus()
        {
            self?.Dispatcher.BeginInvoke(new System.Action(() => self.text_status.Text = MainContent.quoteAPI_connected
                ? Func.GetResource("StatusBar.k04", "Normal").ToString()
                : Func.GetResource("StatusBar.k05", "Error").ToString()));
        }
    }

    /// <summary>The controllers' settings: one tab per installed controller (AddSystemSetting).</summary>
    public class ControllerSetting : UserControl
    {
        public readonly TabControl tabControl = new TabControl();

        public ControllerSetting()
        {
            Content = tabControl;
        }
    }

    /// <summary>The adjusted-price settings page (EnableAdjustedPriceSetting); no settings of its own are defined.</summary>
    public class AdjustedPriceSetting : UserControl
    {
    }
}
