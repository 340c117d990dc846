/*
 * Edits the MCGO RT monitor settings held in one cached settingItem. On Loaded, Reload fills
 * settingItem through TradeAdvAPI and copies its flags and webhook into the checkboxes and text
 * box. Each later checkbox click or webhook edit writes one field back into settingItem and sends
 * the whole item with SetMCGORTMonitorSetting, then logs it with ExtSetting masked. The handlers
 * depend on Reload having created settingItem first; if it has not, they throw inside their try
 * blocks and only log. Closing hides the window rather than destroying it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using I4Framework;
using static I4Framework.Define;

namespace APPManager.SystemManager
{
    /// <summary>
    /// MCgoSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MCgoSettingWindow : System.Windows.Window
    {
        /// <summary>
        /// One instance is shared by Reload and every handler. Each Set call therefore sends all
        /// fields as they currently stand, not only the one just changed.
        /// </summary>
        private TCTradeAdvAPILib.MCGORTMonitorSettingItem settingItem;

        public MCgoSettingWindow()
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);

            if (Prop.MainWindow.IsLoaded)
                Icon = Prop.MainWindow.Icon;

            if (MainContent.AppExtendedResources == "Dark")
                this.Style = Func.GetResource("BlackWindow", null) as Style;

            this.OnApplyTemplate();
            this.Closing += new System.ComponentModel.CancelEventHandler(MCgoSettingWindow_Closing);
            this.Loaded += new RoutedEventHandler(MCgoSettingWindow_Loaded);

            try
            {
                // The right panel gets a white, rounded look only for main-window postfix "4"
                // outside the dark theme. Any failure while styling is silently ignored.
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    border_right.Background = Brushes.White;
                    border_right.BorderBrush = new BrushConverter().ConvertFromString("#888888") as SolidColorBrush;
                    border_right.CornerRadius = new CornerRadius(3);
                }
            }
            catch (Exception)
            {
            }
        }

        public void Reload()
        {
            try
            {
                // Created only on the first Reload; later reloads fill the same object again.
                if (settingItem == null)
                    settingItem = Common.Get_TCTradeAdvAPILib_MCGORTMonitorSettingItem();

                // The Get call runs on its own thread, and Join blocks the calling UI thread until
                // it finishes. If the call throws, it is logged there and settingItem keeps its
                // earlier or default values, which are then shown.
                System.Threading.Thread demoThread = new System.Threading.Thread(
                    new System.Threading.ThreadStart(() =>
                    {
                        try
                        {
                            MainContent.TradeAdvAPI.GetMCGORTMonitorSetting(settingItem);
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                demoThread.Start();
                demoThread.Join();

                // A non-empty ExtSetting is logged as "***", so the webhook text never reaches the
                // log.
                Func.SystemLogger(LogStatus.Info, this, "GetMCGORTMonitorSetting FillInfo=" + settingItem.FillInfo + " Enable=" + settingItem.Enable + " QuoteInfo=" + settingItem.QuoteInfo + " ReportInfo=" + settingItem.ReportInfo + " SignalInfo=" + settingItem.SignalInfo + " TradeInfo=" + settingItem.TradeInfo + " ExtSetting=" + (string.IsNullOrEmpty(settingItem.ExtSetting) ? "" : "***"));

                // Only the value 1 checks a box; 0 or any other value leaves it unchecked.
                checkBox_enable.IsChecked = settingItem.Enable == 1;
                checkBox_quoteInfo.IsChecked = settingItem.QuoteInfo == 1;
                checkBox_tradeInfo.IsChecked = settingItem.TradeInfo == 1;
                checkBox_reportInfo.IsChecked = settingItem.ReportInfo == 1;
                checkBox_fillInfo.IsChecked = settingItem.FillInfo == 1;
                checkBox_signalInfo.IsChecked = settingItem.SignalInfo == 1;
                // The handler is detached while the text is filled in so that loading does not
                // fire a Set call. The finally block re-attaches it even if parsing throws.
                textBox_dingTalkWebhook.TextChanged -= TextBox_dingTalkWebhook_TextChanged;
                try
                {
                    textBox_dingTalkWebhook.Text = "";
                    // ExtSetting is read as ';'-separated key=value entries, with null treated as
                    // empty. For example, "X=1;DingTalkWebHook=abc" puts "abc" in the box. If the
                    // key appears more than once, the last match wins.
                    foreach (string setting in (settingItem.ExtSetting ?? "").Split(';'))
                    {
                        if (setting.Split('=')[0] == "DingTalkWebHook")
                            textBox_dingTalkWebhook.Text = setting.Replace("DingTalkWebHook=", "");
                    }
                }
                finally
                {
                    textBox_dingTalkWebhook.TextChanged += TextBox_dingTalkWebhook_TextChanged;
                }
                // The detail panel is usable only while Enable is checked. The same rule is
                // applied again on each Enable click.
                border_right.IsEnabled = checkBox_enable.IsChecked.Value;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void MCgoSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Reload();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void MCgoSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            System.Windows.Controls.Button btn = this.GetTemplateChild("PART_Close") as System.Windows.Controls.Button;
            if (btn != null)
            {
                btn.Click += new System.Windows.RoutedEventHandler(this.btn_close_Click);
            }

            // Find the PART_TITLEBAR and subscribe to its pressed event. This allows the user to move the window.
            System.Windows.Controls.Border titleBar = this.GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;
            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown += new MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Hide();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// Enable has its own handler, apart from CheckBox_Click, because it also toggles the
        /// panel.
        /// </summary>
        private void checkBox_enable_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                border_right.IsEnabled = checkBox_enable.IsChecked.Value;

                settingItem.Enable = checkBox_enable.IsChecked.Value ? 1 : 0;
                // ExtSetting is rebuilt with only the DingTalkWebHook entry from the text box. Any
                // other entries read in by Reload are not sent back.
                settingItem.ExtSetting = "DingTalkWebHook=" + textBox_dingTalkWebhook.Text;
                MainContent.TradeAdvAPI.SetMCGORTMonitorSetting(settingItem);
                Func.SystemLogger(LogStatus.Info, this, "SetMCGORTMonitorSetting FillInfo=" + settingItem.FillInfo + " Enable=" + settingItem.Enable + " QuoteInfo=" + settingItem.QuoteInfo + " ReportInfo=" + settingItem.ReportInfo + " SignalInfo=" + settingItem.SignalInfo + " TradeInfo=" + settingItem.TradeInfo + " ExtSetting=" + (string.IsNullOrEmpty(settingItem.ExtSetting) ? "" : "***"));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                CheckBox _this = sender as CheckBox;
                int isChecked = _this.IsChecked.Value ? 1 : 0;
                // The Tag selects the field: "0" FillInfo, "1" QuoteInfo, "2" TradeInfo, "3"
                // ReportInfo, "4" SignalInfo. Any other tag changes nothing, but the item is still
                // sent. A null Tag throws and is logged.
                switch (_this.Tag.ToString())
                {
                    case "0":
                        settingItem.FillInfo = isChecked;
                        break;
                    case "1":
                        settingItem.QuoteInfo = isChecked;
                        break;
                    case "2":
                        settingItem.TradeInfo = isChecked;
                        break;
                    case "3":
                        settingItem.ReportInfo = isChecked;
                        break;
                    case "4":
                        settingItem.SignalInfo = isChecked;
                        break;
                }
                MainContent.TradeAdvAPI.SetMCGORTMonitorSetting(settingItem);
                Func.SystemLogger(LogStatus.Info, this, "SetMCGORTMonitorSetting FillInfo=" + settingItem.FillInfo + " Enable=" + settingItem.Enable + " QuoteInfo=" + settingItem.QuoteInfo + " ReportInfo=" + settingItem.ReportInfo + " SignalInfo=" + settingItem.SignalInfo + " TradeInfo=" + settingItem.TradeInfo + " ExtSetting=" + (string.IsNullOrEmpty(settingItem.ExtSetting) ? "" : "***"));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void TextBox_dingTalkWebhook_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // This runs on every text change, so each keystroke sends a full Set call, and
                // ExtSetting ends up holding only the webhook entry.
                settingItem.ExtSetting = "DingTalkWebHook=" + textBox_dingTalkWebhook.Text;
                MainContent.TradeAdvAPI.SetMCGORTMonitorSetting(settingItem);
                Func.SystemLogger(LogStatus.Info, this, "SetMCGORTMonitorSetting FillInfo=" + settingItem.FillInfo + " Enable=" + settingItem.Enable + " QuoteInfo=" + settingItem.QuoteInfo + " ReportInfo=" + settingItem.ReportInfo + " SignalInfo=" + settingItem.SignalInfo + " TradeInfo=" + settingItem.TradeInfo + " ExtSetting=" + (string.IsNullOrEmpty(settingItem.ExtSetting) ? "" : "***"));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
