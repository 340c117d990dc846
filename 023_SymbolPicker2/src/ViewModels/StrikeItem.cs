/*
 * Represents one strike price for the strike column. It keeps the numeric value for ordering
 * beside two strings for display, and the constructor fills all three. The item also acts as a
 * comparer that orders items by numeric strike.
 */
using Prism.Mvvm;
using System.Collections.Generic;

namespace SymbolPicker2.ViewModels
{
    public class StrikeItem : BindableBase, IComparer<StrikeItem>
    {
        public decimal Strike { get; private set; }

        private string strikeString;
        public string StrikeString
        {
            get { return strikeString; }
            set
            {
                if(strikeString == value)
                {
                    return;
                }
                strikeString = value;
                RaisePropertyChanged(nameof(StrikeString));
            }
        }

        private string displayStrike;
        public string DisplayStrike
        {
            get { return displayStrike; }
            set
            {
                if(displayStrike == value)
                {
                    return;
                }
                displayStrike = value;
                RaisePropertyChanged(nameof(DisplayStrike));
            }
        }

        public StrikeItem(decimal strike, string display_strike)
        {
            this.Strike = strike;
            this.DisplayStrike = display_strike;

            // The decimal text keeps the value's scale, so 17500.0m gives "17500.0", while
            // DisplayStrike keeps whatever label the caller passed.
            this.StrikeString = strike.ToString();
        }
        /// <summary>
        /// Orders by Strike alone and ignores both strings. Both arguments must be non-null.
        /// </summary>
        public int Compare(StrikeItem x, StrikeItem y)
        {
            return x.Strike.CompareTo(y.Strike);
        }

        /// <summary>
        /// Lists that fall back to ToString show the caller's label rather than the type name.
        /// </summary>
        public override string ToString()
        {
            return DisplayStrike;
        }
    }
}
