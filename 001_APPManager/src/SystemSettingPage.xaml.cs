/*
 * A settings page with a set of section buttons and a content host named Context. Each button
 * passes its numeric Tag to ShowPage, which resets every button style, marks one button as
 * selected and puts the matching page from MainContent into Context. The first Loaded event shows
 * the trade section. The firstLoad flag stops later Loaded events, or a load after a section was
 * already chosen, from resetting that choice. The static self field refers to the most recently
 * constructed instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using APPManager;
using I4Framework;
using Newtonsoft.Json.Linq;

namespace APPManager
{
    /// <summary>
    /// SystemSettingPage.xaml 的互動邏輯
    /// </summary>
    public partial class SystemSettingPage : UserControl
    {
        /// <summary>
        /// Every constructor call overwrites this field, so it always points at the latest instance
        /// built.
        /// </summary>
        public static SystemSettingPage self;

        /// <summary>
        /// The flag is cleared both on the first load and in ShowPage. As a result, a section
        /// chosen before the page first loads is not replaced by the trade default.
        /// </summary>
        private bool firstLoad = true;

        public SystemSettingPage()
        {
            InitializeComponent();

            self = this;

            this.Loaded += SystemSettingPage_Loaded;

            // PreviewMouseDown tunnels down the element tree, so the section switches before the
            // button handles the press itself. It fires for any mouse button, not only the left
            // one.
            btn_trade.PreviewMouseDown += new MouseButtonEventHandler( btn_PreviewMouseDown );
            btn_quote.PreviewMouseDown += new MouseButtonEventHandler( btn_PreviewMouseDown );
            btn_system.PreviewMouseDown += new MouseButtonEventHandler( btn_PreviewMouseDown );
            btn_help.PreviewMouseDown += new MouseButtonEventHandler( btn_PreviewMouseDown );
            btn_tradeGroup.PreviewMouseDown += new MouseButtonEventHandler( btn_PreviewMouseDown );
            btn_workSpace.PreviewMouseDown += new MouseButtonEventHandler( btn_PreviewMouseDown );

            btn_tradeGroup.Visibility = System.Windows.Visibility.Visible;
        }

        void SystemSettingPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (firstLoad)
            {
                firstLoad = false;
                btn_trade.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                Context.Content = MainContent.page3;
            }

            // This check runs on every load. In either of these layout modes, the first column is
            // fixed at 251 wide.
            if( MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4" )
            {
                grid1.ColumnDefinitions[ 0 ].Width = new GridLength( 251 );
            }
        }

        void btn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Button btn = sender as Button;
            // Each button's Tag must hold an integer text. int.Parse throws for anything else, and
            // this handler has no catch.
            ShowPage(int.Parse(btn.Tag.ToString()));
        }

        public void ShowPage(int page)
        {
            firstLoad = false;
            btn_trade.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem") as Style;
            btn_quote.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem") as Style;
            btn_system.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem") as Style;
            btn_help.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem") as Style;
            btn_tradeGroup.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem") as Style;
            btn_workSpace.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem") as Style;

            // No case 4 exists. Page 4, like any other unlisted number, falls to the default
            // branch and shows the trade section, the same as case 1.
            switch (page)
            {
                case 1:
                    Context.Content = MainContent.page3;
                    btn_trade.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                    break;
                case 2:
                    Context.Content = MainContent.page4;
                    btn_quote.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                    break;
                case 3:
                    Context.Content = MainContent.page5;
                    btn_system.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                    break;
                case 5:
                    // Only the help page is obtained through PageHostWindow.TakePage rather than
                    // being assigned directly from MainContent.
                    Context.Content = PageHostWindow.TakePage(MainContent.page6);
                    btn_help.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                    break;
                case 6:
                    Context.Content = MainContent.page10;
                    btn_tradeGroup.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                    break;
                case 7:
                    Context.Content = MainContent.page11;
                    btn_workSpace.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                    break;
                default:
                    Context.Content = MainContent.page3;
                    btn_trade.Style = I4Framework.Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                    break;
            }
        }
    }
}
