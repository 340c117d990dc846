using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// The page buttons of the NewAppManager "1" layout: apps (btn1), app management (btn2),
    /// settings (btn3), and the system update button (btn4) shown once an update is downloaded.
    /// </summary>
    public class MenuBar : UserControl
    {
        public readonly Button btn1, btn2, btn3;
        public static Button btn4;

        public MenuBar()
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            btn1 = PageButton(panel, "APPM.k804", "Apps management", 1);
            btn2 = PageButton(panel, "APPM.k814", "Apps management", 2);
            btn3 = PageButton(panel, "APPM.k803", "Settings", 3);
            btn4 = UpdateButton(panel);
            Content = panel;
        }

        internal static Button PageButton(Panel panel, string key, string text, int page)
        {
            Button button = new Button { Content = Func.GetResource(key, text).ToString(), Margin = new Thickness(2) };
            button.Click += (s, e) => MainContent.self.ShowPage(page);
            panel.Children.Add(button);
            return button;
        }

        internal static Button UpdateButton(Panel panel)
        {
            Button button = new Button { Content = Func.GetResource("APPM.k910", "System Update").ToString(), Margin = new Thickness(2), Visibility = Visibility.Collapsed };
            button.Click += (s, e) => MainContent.DoSystemUpdate();
            panel.Children.Add(button);
            return button;
        }
    }

    /// <summary>
    /// The page buttons of the NewAppManager "2" and floating layouts: each page has a selected
    /// (btn1, btn2) and an unselected (btn1_2, btn2_2) button, and btn4 is the system update.
    /// </summary>
    public class MenuBar2 : UserControl
    {
        public static MenuBar2 self;
        public readonly Button btn1, btn1_2, btn2, btn2_2, btn4;

        public MenuBar2()
        {
            self = this;
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            btn1 = MenuBar.PageButton(panel, "APPM.k804", "Apps management", 1);
            btn1_2 = MenuBar.PageButton(panel, "APPM.k804", "Apps management", 1);
            btn2 = MenuBar.PageButton(panel, "APPM.k814", "Apps management", 2);
            btn2_2 = MenuBar.PageButton(panel, "APPM.k814", "Apps management", 2);
            btn1.FontWeight = btn2.FontWeight = FontWeights.Bold;
            btn1.Visibility = btn2.Visibility = Visibility.Collapsed;
            btn4 = MenuBar.UpdateButton(panel);
            Content = panel;
        }
    }

    /// <summary>
    /// The floating layout's login panel (the member id and the order and fill counts), which the
    /// member events and the report counts update when there is one. No part shows one, so self
    /// and floatingModeData stay null and the callers pass it by.
    /// </summary>
    public class FloatingModeUserControl : UserControl
    {
        public static FloatingModeUserControl self;
        public static FloatingModeData floatingModeData;

        public void ChangeLoginID(string loginid) { }

        public class FloatingModeData
        {
            public int OrderCount, FillCount;
        }
    }

    /// <summary>
    /// The TW layout's handle that widens the main window again, which UserControl_Loaded shows
    /// when there is one. No part makes one, so self stays null.
    /// </summary>
    public class MainWindowExpander : UserControl
    {
        public static MainWindowExpander self;
    }
}
