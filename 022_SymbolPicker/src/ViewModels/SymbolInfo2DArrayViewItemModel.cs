/*
 * Backs one cell of the option grid. It holds an OptionSymbolInfo that may be null for an empty
 * slot, plus check, enabled and visible state, a strike, and an ATM type that picks the background
 * colour.
 */
using Prism.Mvvm;
using System.Windows.Media;
using Puzzle.Predefine.Domains;
namespace SymbolPicker.ViewModels
{
    public class SymbolInfo2DArrayViewItemModel : BindableBase
    {
        private bool isChecked;
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                RaisePropertyChanged(() => IsChecked);
            }
        }

        private bool isEnabled = true;

        public bool IsEnabled
        {
            get
            {
                // A cell without a symbol is never enabled, whatever isEnabled holds; the setter
                // only records the flag.
                if (null != SymbolInfoBase && isEnabled)
                    return true;
                else
                    return false;
            }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                RaisePropertyChanged(() => IsEnabled);
            }
        }

        public bool Visible
        {
            get
            {
                // Visible only when a symbol is attached. Assignments are ignored.
                if (null != SymbolInfoBase)
                    return true;
                else
                    return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public OptionSymbolInfo SymbolInfoBase { get; private set; }

        private int _ATMType = 0;
        public int ATMType
        {
            get
            {
                return _ATMType;
            }
            set
            {
                
                if (_ATMType == value) return;
                _ATMType = value;
                RaisePropertyChanged(() => ATMType);
                // BGColor is derived from ATMType, so its change is announced here as well.
                RaisePropertyChanged(() => BGColor);                
            }
        }

        public SolidColorBrush BGColor {
            get
            {
                // A value of 0, or anything other than 1 or 2, gives a transparent background.
                // Values 1 and 2 each give a fixed colour parsed from its hex string, and a new
                // brush is built on every read.
                if (ATMType == 0)
                {
                    return Brushes.Transparent;
                }
                else if (ATMType == 1)
                {
                    return new BrushConverter().ConvertFromString("#99E8A420") as SolidColorBrush;
                }
                else if (ATMType == 2)
                {
                    return new BrushConverter().ConvertFromString("#99009FE8") as SolidColorBrush;
                }
                else            
                    return Brushes.Transparent;
            }
            set { }
        }

        private decimal strike;
        public decimal Strike
        {
            get
            {                
                return strike;
            }
            set
            {
                if (strike == value) return;
                strike = value;
                RaisePropertyChanged(() => Strike);
            }
        }

        private object _dataObj;
        public object dataObj {
            get { return _dataObj; }
            set
            {
                // Unlike the other setters, this one raises PropertyChanged even when the value is
                // unchanged.
                _dataObj = value;
                RaisePropertyChanged(() => this.dataObj);
            }
        }

        public SymbolInfo2DArrayViewItemModel(OptionSymbolInfo symbolInfoBase)
        {
            // dataObj starts as the cell itself, so a binding on it reaches this object.
            dataObj = this;
            this.SymbolInfoBase = symbolInfoBase;
        }
    }
}
