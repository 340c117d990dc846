// Stand-in for CefSharp.Wpf's ChromiumWebBrowser and CefSettings: no page is loaded; the control
// shows the address it is sent to and raises AddressChanged as a navigation would.
using System;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class CefSettings : CefSettingsBase
    {
    }

    /// <summary>The WPF browser as view models hold it.</summary>
    public interface IWpfWebBrowser
    {
        string Address { get; set; }
    }

    public class ChromiumWebBrowser : ContentControl, IDisposable, IWpfWebBrowser
    {
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(
            "Address", typeof(string), typeof(ChromiumWebBrowser), new PropertyMetadata(null, OnAddressChanged));

        public ChromiumWebBrowser()
        {
            Content = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4) };
        }

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public RequestContext RequestContext { get; set; }

        public IKeyboardHandler KeyboardHandler { get; set; }

        public event DependencyPropertyChangedEventHandler AddressChanged;

        private static void OnAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var browser = (ChromiumWebBrowser)d;
            if (browser.Content is TextBlock text) text.Text = (string)e.NewValue;
            browser.AddressChanged?.Invoke(browser, e);
        }

        public void Dispose()
        {
            Content = null;
        }
    }
}
