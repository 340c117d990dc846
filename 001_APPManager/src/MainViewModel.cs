/*
 * View model that holds a CefSharp WPF browser and a title. Both setters raise PropertyChanged
 * through the ChangeAndNotify extension on the event delegate. The constructor subscribes the
 * model to its own event, so OnPropertyChanged sees every change, though its "Title" case takes no
 * action.
 */
using CefSharp;
using CefSharp.Wpf;
using System.ComponentModel;

namespace APPManager
{
    public class MainViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;


        private IWpfWebBrowser webBrowser;
        public IWpfWebBrowser WebBrowser
        {
            get { return this.webBrowser; }
            set { this.PropertyChanged.ChangeAndNotify(ref this.webBrowser, value, () => this.WebBrowser); }
        }

        private string title;
        public string Title
        {
            get { return this.title; }
            set { this.PropertyChanged.ChangeAndNotify(ref this.title, value, () => this.Title); }
        }


        public MainViewModel()
        {
            this.PropertyChanged += this.OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Title":
                    break;
            }
        }
    }
}
