/*
 * Stores a reference price, symbol and last price set by its owner. Convert reads none of them nor
 * the bound value, and always returns the par brush from the application resources.
 */
using I4Framework;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace TWTickTrend
{
    // Binding成交價的顏色
    public class PriceColorConverter : IValueConverter
    {
        /// <summary>
        /// Each setter only stores a changed value and raises no change notification, so a binding
        /// using this converter re-runs only when its own source changes.
        /// </summary>
        public long ReferencePrice
        {
            get
            {
                return referencePrice;
            }

            set
            {
                if (value == referencePrice) return;
                referencePrice = value;
            }
        }

        public string Symbol
        {
            get
            {
                return symbol;
            }

            set
            {
                if (value == symbol) return;
                symbol = value;
            }
        }

        public long lLastPrice
        {
            get
            {
                return _lLastPrice;
            }

            set
            {
                if (value == _lLastPrice) return;
                _lLastPrice = value;
            }
        }

        public PriceColorConverter()
        {
            referencePrice = 0;
            _lLastPrice = long.MinValue;
        }

        long referencePrice;
        private string symbol;

        static System.Windows.Media.SolidColorBrush blueBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);
        private long _lLastPrice;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // as yields null if the resource is missing or is not a SolidColorBrush, and the
            // binding then receives null.
            return Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;

        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
