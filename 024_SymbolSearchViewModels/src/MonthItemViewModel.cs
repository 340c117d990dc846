/*
 * Holds a header and a selection flag for one selectable entry. Setting the flag raises change
 * notifications for both brushes, since each is computed from it on every read.
 */
using I4Framework;
using Prism.Mvvm;
using System.Windows.Media;

namespace SymbolSearch.ViewModels {
    public class MonthItemViewModel : BindableBase {

        private string _Header;
        private bool _IsSelected;

        public string Header {
            get { return this._Header; }
            set { this.SetProperty ( ref this._Header, value, "Header" ); }
        }

        public bool IsSelected {
            get { return this._IsSelected; }
            set {
                this.SetProperty ( ref this._IsSelected, value, "IsSelected" );
                this.RaisePropertyChanged ( "BGColor" );
                this.RaisePropertyChanged ( "FGColor" );
            }
        }

        public SolidColorBrush BGColor {
            // A selected item uses the "SellBG" resource brush, or null if that resource is not a
            // SolidColorBrush. The empty setters here and on FGColor discard any value assigned to
            // them.
            get { return this.IsSelected ? ( Func.GetResource ( "SellBG" ) as SolidColorBrush ) : Brushes.Transparent; }
            set { }
        }

        public SolidColorBrush FGColor {
            get { return this.IsSelected ? Brushes.White : ( Func.GetResource ( "DataGridFG" ) as SolidColorBrush ); }
            set { }
        }
    }
}
