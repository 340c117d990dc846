/*
 * Wraps one option strike as its original text, its parsed decimal value and a separate display
 * string, and orders items by the decimal value.
 */
using Prism.Mvvm;
using System.Collections.Generic;
namespace SymbolPicker.DataStruct
{
    class StrikeItem : BindableBase, IComparer<StrikeItem>
    {
        public decimal Strike { get; private set; }

        private string strikeString;
        public string StrikeString
        {
            get
            {
                return strikeString;
            }
            set
            {
                if (strikeString == value) return;
                strikeString = value;
                RaisePropertyChanged(() => StrikeString);
            }
        }

        private string displayStrike;
        public string DisplayStrike
        {
            get
            {
                return displayStrike;
            }
            set
            {
                if (displayStrike == value) return;
                displayStrike = value;
                RaisePropertyChanged(() => DisplayStrike);
            }
        }

        public StrikeItem(string strike)
        {
            StrikeString = strike;
            // decimal.Parse uses the current culture and throws on text that isn't a number, so
            // the constructor fails for a bad strike string.
            Strike = decimal.Parse(strike);
        }

        public int Compare(StrikeItem x, StrikeItem y)
        {
            // This is a numeric comparison: 9.5 sorts before 10, although "10" would come first as
            // text.
            return x.Strike.CompareTo(y.Strike);
        }

        /// <summary>
        /// Shows DisplayStrike, which stays null until it is set.
        /// </summary>
        public override string ToString() { return DisplayStrike; }
    }
}
