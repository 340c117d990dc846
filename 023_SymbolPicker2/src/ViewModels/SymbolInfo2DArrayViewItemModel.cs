/*
 * Represents one cell of the option grid and wraps an OptionSymbolInfo, which may be null when the
 * month has no option at that strike. A null symbol hides the cell and reads as disabled whatever
 * the stored enabled flag says. ATMType chooses the background brush, and setting it also raises a
 * notice for BGColor so the shading repaints. The cell points dataObj at itself when it is built.
 */
using Puzzle.Predefine.Domains;
using Prism.Mvvm;
using System.Windows.Media;

namespace SymbolPicker2.ViewModels
{
    public class SymbolInfo2DArrayViewItemModel : BindableBase
    {
        private bool isChecked;
        public bool IsChecked {
            get { return isChecked; }
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        private bool isEnabled = true;
        public bool IsEnabled
        {
            get
            {
                // Without a symbol the cell is disabled even when isEnabled is true.
                // SymbolInfoBase can only be set inside this class, so the result changes only
                // when the flag changes.
                return isEnabled && SymbolInfoBase is not null;
            }
            set 
            {
                if(isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        public bool Visible
        {
            get
            {
                return SymbolInfoBase is not null;
            }
            // The setter ignores its value, so visibility follows SymbolInfoBase alone.
            set
            {
                
            }
        }

        private int _ATMType;

        public SymbolInfo2DArrayViewItemModel(OptionSymbolInfo symbolInfoBase)
        {

            dataObj =  this;
            SymbolInfoBase = symbolInfoBase;
        }

        public int ATMType
        {
            get {
                return _ATMType;
            }
            set
            {
                if(_ATMType == value)
                {
                    return;
                }
                _ATMType = value;
                RaisePropertyChanged(nameof(ATMType));
                // BGColor has no backing field. Its notice must be raised here whenever ATMType
                // changes, or a bound background would keep its old brush.
                RaisePropertyChanged(nameof(BGColor));
            }
        }

        public SolidColorBrush BGColor {
            get
            {
                // A value of 0 gives transparent, and 1 and 2 give two semi-transparent colours
                // parsed from hex strings. Any other value also gives transparent. A new brush is
                // parsed on every read of 1 or 2.
                if (ATMType == 0)
                {
                    return Brushes.Transparent;
                }
                else
                                if (ATMType == 1)
                {
                    return new BrushConverter().ConvertFromString("#99E8A420") as SolidColorBrush;
                }
                                else
                                if (ATMType == 2)
                {
                    return new BrushConverter().ConvertFromString("#99009FE8") as SolidColorBrush;
                }
                return Brushes.Transparent;
            }
            // The setter ignores its value, because the brush is always derived from ATMType.
            set
            {

            }
        }
        public decimal Strike
        {
            get { return strike; }
            set
            {
                if (strike == value) {
                    return;
                }
                strike = value;
                RaisePropertyChanged(nameof(Strike));
            }
        }
        public OptionSymbolInfo SymbolInfoBase
        {
            get;
            private set;
        } = null;

        private decimal strike;
        private object _dataObj;
        public object dataObj
        {
            get
            {
                return _dataObj;
            }
            set
            {
                _dataObj = value;
                RaisePropertyChanged(nameof(dataObj));
            }
        }
    }
}
