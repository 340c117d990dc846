/*
 * Holds one symbol's text fields for binding. Only Header is derived: it is computed from Symbol
 * on each read, has no storage, and its setter discards values.
 */
using Prism.Mvvm;

namespace SymbolSearch.ViewModels {
    public class SymbolItemViewModel : BindableBase {
        private string _Symbol;
        private string _Name;
        private string _SymbolName;
        private string _ShortName;
        private string _TradeSymbol;

        /// <summary>
        /// 标的品种代码
        /// </summary>
        public string Symbol {
            get { return this._Symbol; }
            set {
                this.SetProperty ( ref this._Symbol, value, "Symbol" );
                // Header is computed from Symbol, so a binding to Header only refreshes because of
                // this notification.
                this.RaisePropertyChanged ( "Header" );
            }
        }

        /// <summary>
        /// 标的品种名称
        /// </summary>
        public string Name {
            get { return this._Name; }
            set { this.SetProperty ( ref this._Name, value, "Name" ); }
        }

        /// <summary>
        /// 标的品种光说Symbol
        /// </summary>
        public string Header {
            // Splits Symbol on dots and rejoins every segment after the first two with dots. For
            // example, "A.B.C.D" gives "C.D". A null or empty Symbol, or one with only one or two
            // segments, gives an empty string.
            get {
                if ( string.IsNullOrEmpty ( this.Symbol ) ) {
                    return "";
                }
                string[] strs = this.Symbol.Split ( '.' );
                string all = "";
                // Starting at index 2 skips the first two segments. A dot is added only between
                // kept segments, so the result never starts with one.
                for ( int i = 2 ; i < strs.Length ; i++ ) {
                    if ( all.Length > 0 ) {
                        all = all + ".";
                    }
                    all = all + strs[i];
                } 
                return all;
            }
            set { }
        }

        /// <summary>
        /// 标的品种品种名称
        /// </summary>
        public string SymbolName {
            get { return this._SymbolName; }
            set { this.SetProperty ( ref this._SymbolName, value, "SymbolName" ); }
        }

        /// <summary>
        /// 标的品种缩写名称
        /// </summary>
        public string ShortName {
            get { return this._ShortName; }
            set { this.SetProperty ( ref this._ShortName, value, "ShortName" ); }
        }

        /// <summary>
        /// 品种代码
        /// </summary>
        public string TradeSymbol {
            get { return this._TradeSymbol; }
            set { this.SetProperty ( ref this._TradeSymbol, value, "TradeSymbol" ); }
        }
    }
}
