/*
 * Picks a foreground brush from application resources for a cell, and the binding's string
 * parameter decides how the bound value is read. Area "5" treats the value as a signed number and
 * colours it by sign. Areas "1", "3" and "4" read it as an int code for a price type, an order
 * type or an order side. Any other parameter uses highlight brushes keyed on price type, and codes
 * that match nothing fall back to a neutral brush.
 */
using I4Framework;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Order.Converter
{
    class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            string area = (string)parameter;
            if (area == "5")
            {
                Decimal dLast;
                // The value's text is parsed with the current culture. A parse failure leaves
                // dLast at 0, which selects the par brush, and a null value throws on ToString.
                // For example, "-1.5" gives the down brush.
                Decimal.TryParse(value.ToString(), out dLast);
                if (dLast > 0)
                    return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                else if (dLast < 0)
                    return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                else
                    return Func.GetResource("OM_FG_Par") as SolidColorBrush;
            }
            else
            {
                // Every area except "5" needs the value to be a boxed int, and the cast throws
                // otherwise.
                int ptype = (int)value;
                if (area == "1")
                {
                    if (ptype == (int)PriceDataType.ParPrice)
                        return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                    else if (ptype == (int)PriceDataType.UpPrice)
                        return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                    else if (ptype == (int)PriceDataType.DownPrice)
                        return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                    else if (ptype == (int)PriceDataType.UpperLimitPrice)
                        return Func.GetResource("OM_FG_UpperLimit") as SolidColorBrush;
                    else if (ptype == (int)PriceDataType.LowerLimitPrice)
                        return Func.GetResource("OM_FG_LowerLimit") as SolidColorBrush;
                    else
                        return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                }
                // Every branch of area "1" returns, so control reaches this test only for other
                // areas.
                if (area == "3")
                {
                    // Offer shares the neutral par brush, while Bid and Ask get the buy and sell
                    // brushes.
                    if (ptype == (int)OrderType.Offer)
                    {
                        return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                    }
                    else if (ptype == (int)OrderType.Bid)
                    {
                        SolidColorBrush resource1 = Func.GetResource("OM_FG_Buy") as SolidColorBrush;
                        return Func.GetResource("OM_FG_Buy") as SolidColorBrush;
                    }
                    else if (ptype == (int)OrderType.Ask)
                        return Func.GetResource("OM_FG_Sell") as SolidColorBrush;
                    else
                        return Func.GetResource("OM_FG_Par") as SolidColorBrush;
                }
                if (area == "4")
                {
                    // column Buy Sell
                    if (ptype == (int)OrderSide.Buy)
                    {
                        return Func.GetResource("OM_FG_Up") as SolidColorBrush;
                    }
                    if (ptype == (int)OrderSide.Sell)
                    {
                        return Func.GetResource("OM_FG_Down") as SolidColorBrush;
                    }
                    if (ptype == (int)OrderSide.Borrow)
                    {
                        // Borrow has no resource key, so a new brush is parsed from a fixed colour
                        // string on every call.
                        return new BrushConverter().ConvertFromString("#ff1E90FF") as SolidColorBrush;
                    }
                    // Any side other than the three above uses the grid's default foreground.
                    return Func.GetResource("DataGridFG") as SolidColorBrush;
                }

                else
                {
                    // This branch is reached for area "2", for a null parameter and for any
                    // unrecognised area. Limit prices get no highlight of their own here and use
                    // the plain one.
                    if (ptype == (int)PriceDataType.UpPrice)
                        return Func.GetResource("OM_FG_Up_Highlight") as SolidColorBrush;
                    else if (ptype == (int)PriceDataType.DownPrice)
                        return Func.GetResource("OM_FG_Down_Highlight") as SolidColorBrush;
                    else
                        return Func.GetResource("OM_FG_Highlight") as SolidColorBrush;
                }
            }
        }
        /// <summary>
        /// This throws on every call, so bindings that use this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
