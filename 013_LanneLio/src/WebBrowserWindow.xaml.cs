using System;
using System.Windows;

namespace LanneLio
{
    /// <summary>A window showing one web page (the help site); the caller sets m_sUrl before Show.</summary>
    public partial class WebBrowserWindow : Window
    {
        public string m_sUrl = "";

        public WebBrowserWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Uri uri;
            if (Uri.TryCreate(m_sUrl, UriKind.Absolute, out uri))
            {
                webBrowser.Navigate(uri);
            }
        }
    }
}
