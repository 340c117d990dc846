/*
 * Modal consent dialog shown before a trade account is added. The constructor loads a
 * culture-specific consent text file into text_consent, switches to dark colours when the app
 * theme is "Dark", and fills the title and two text blocks from resources by replacing their
 * placeholders. The OK button is enabled only while all three check boxes are checked. OK sets
 * DialogResult to true and the close border sets it to false, so the caller learns whether consent
 * was given.
 */
using I4Framework;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace APPManager.SystemManager
{
    public partial class AddTradeAccountConsentWindow : Window
    {
        public AddTradeAccountConsentWindow()
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);

            this.border_close.MouseLeftButtonUp += border_close_MouseLeftButtonUp;

            // ReadFile only fills text_consent when the file exists; otherwise the consent box
            // keeps its XAML content, and read errors are logged rather than thrown.
            ReadFile();

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Background = new BrushConverter().ConvertFromString("#2d2d30") as SolidColorBrush;
                this.border_title.Background = new BrushConverter().ConvertFromString("#333337") as SolidColorBrush;
                this.text_title.Foreground = new BrushConverter().ConvertFromString("#d1d1d1") as SolidColorBrush;
                this.text_consent.Background = new BrushConverter().ConvertFromString("#2d2d30") as SolidColorBrush;
                this.text_consent.Foreground = new BrushConverter().ConvertFromString("#d1d1d1") as SolidColorBrush;

                this.img_close.Style = Func.GetResource("TCoreLoginCloseImage") as Style;
                this.border_close.Background = Brushes.Transparent;
            }

            // The app name from resources, with a fixed text fragment removed and trimmed,
            // replaces the [OEM] placeholder in both the title and text2.
            string name = Func.GetResource("App.Name").ToString().Replace("咏春", "").Trim();
            this.text_title.Text = Func.GetResource("AddTradeAccountConsentWindow.k00", "").ToString().Replace("[OEM]", name).Trim();
            var now = DateTime.Now;
            // Date parts are inserted without zero padding; for example, month 3 and day 5 give
            // "3" and "5", not "03" and "05".
            this.text1.Text = Func.GetResource("AddTradeAccountConsentWindow.k01", "").ToString().Replace("[YYYY]", now.Year.ToString()).Replace("[MM]", now.Month.ToString()).Replace("[DD]", now.Day.ToString()).Trim();
            this.text2.Text = Func.GetResource("AddTradeAccountConsentWindow.k02", "").ToString().ToString().Replace("[OEM]", name).Trim();
        }

        /// <summary>
        /// 關閉按鈕
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void border_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog; false means consent was
            // not given.
            this.DialogResult = false;
        }

        private void ReadFile()
        {
            try
            {
                // The path is built by plain concatenation, so AppRootPath must already end with a
                // separator; for example, culture "en-US" gives "TradeAccountConsent_en-US.txt".
                string filePath = Prop.AppRootPath + "TradeAccountConsent_" + Prop.AppCulture + ".txt";

                if (File.Exists(filePath))
                {
                    using (StreamReader sr = new StreamReader(filePath))
                    {
                        this.text_consent.Text = sr.ReadToEnd();
                        sr.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked is a nullable bool, so comparing with true counts an indeterminate or
                // null box as unchecked; unchecking any one box disables OK again.
                if (this.checkBox1.IsChecked == true && this.checkBox2.IsChecked == true && this.checkBox3.IsChecked == true)
                    this.btn_ok.IsEnabled = true;
                else
                    this.btn_ok.IsEnabled = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // True tells the caller that the user accepted all three conditions.
            this.DialogResult = true;
        }
    }
}
