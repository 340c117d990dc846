/*
 * Shows a clickable class name that opens its link through AppList3.self, using the control's Tag
 * as the base URL and appending the current locale.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager
{
    /// <summary>
    /// ClassItem.xaml 的互動邏輯
    /// </summary>
    public partial class ClassItem : UserControl
    {
        public ClassItem()
        {
            InitializeComponent();
            text_className.MouseLeftButtonUp += text_className_MouseLeftButtonUp;
        }

        private void text_className_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Nothing happens without a Tag. The locale is added with &, so a Tag of
                // "...?id=5" becomes "...?id=5&locale=" plus MainContent.url_locale, and failures
                // are logged.
                if (this.Tag != null && sender is TextBlock)
                {
                    AppList3.self.OpenLink(this.Tag.ToString() + "&locale=" + MainContent.url_locale);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
