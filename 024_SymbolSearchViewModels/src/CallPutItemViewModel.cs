/*
 * Holds a header and a selection flag for one selectable entry. Setting the flag also raises
 * change notifications for the background and foreground brushes, because both brushes are
 * computed from the flag.
 */
using I4Framework;
using Prism.Mvvm;
using System.Windows.Media;

namespace SymbolSearch.ViewModels {
    public class CallPutItemViewModel : BindableBase {
        private string _Header;
        private bool _IsSelected;

        public string Header {
            get { return this._Header; }
            set { 
                this.SetProperty ( ref this._Header, value, "Header" ); 
            }
        }

        public bool IsSelected {
            get { return this._IsSelected; }
            set {
                this.SetProperty ( ref this._IsSelected, value, "IsSelected" );
                this.RaisePropertyChanged ( "BGColor" );
                this.RaisePropertyChanged ( "FGColor" );
            }
        }

        /// <summary>
        /// A selected item uses the brush stored under the "BuyBG" resource key. The cast uses
        /// "as", so a resource that is not a SolidColorBrush gives null. An unselected item is
        /// transparent.
        /// </summary>
        public SolidColorBrush BGColor {
            get { return this.IsSelected ? ( Func.GetResource ( "BuyBG" ) as SolidColorBrush ) : Brushes.Transparent; }
            set { }
        }

        public SolidColorBrush FGColor {
            get { return this.IsSelected ? Brushes.White : ( Func.GetResource ( "DataGridFG" ) as SolidColorBrush ); }
            set { }
        }
    }
}
