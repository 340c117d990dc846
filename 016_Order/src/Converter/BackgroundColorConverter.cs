/*
 * Picks a brush or style from application resources for a price cell. The binding's string
 * parameter selects a display area, and the bound value is read as an integer code. Areas "1" and
 * "3" share one brush table, area "2" returns button styles, area "4" alternates row backgrounds,
 * and any other parameter, null included, falls to highlight brushes. Any resource that is missing
 * or of another type comes back as null because of the as cast.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Order.Converter
{
    class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast needs the bound value to be a boxed int, so a null or any other
            // type throws here before the area is checked.
            int ptype = (int)value;
            string area = (string)parameter;
            if (area == "1" || area == "3")
            {
                if (ptype == (int)PriceDataType.ParPrice)
                    return Func.GetResource("OM_BG_Par") as SolidColorBrush;
                else if (ptype == (int)PriceDataType.UpPrice)
                    return Func.GetResource("OM_BG_Up") as SolidColorBrush;
                else if (ptype == (int)PriceDataType.DownPrice)
                    return Func.GetResource("OM_BG_Down") as SolidColorBrush;
                else if (ptype == (int)PriceDataType.UpperLimitPrice)
                    return Func.GetResource("OM_BG_UpperLimit") as SolidColorBrush;
                else if (ptype == (int)PriceDataType.LowerLimitPrice)
                    return Func.GetResource("OM_BG_LowerLimit") as SolidColorBrush;
                else
                    return Func.GetResource("OM_BG_Par") as SolidColorBrush;
            }
            else if (area == "2")
            {
                // Area "2" returns a Style rather than a brush, so the binding target must be a
                // Style property. As in the brush table above, unknown codes fall back to the par
                // style.
                if (ptype == (int)PriceDataType.ParPrice)
                    return Func.GetResource("OrderManager_ButtonStyle_Par") as Style;
                else if (ptype == (int)PriceDataType.UpPrice)
                    return Func.GetResource("OrderManager_ButtonStyle_Up") as Style;
                else if (ptype == (int)PriceDataType.DownPrice)
                    return Func.GetResource("OrderManager_ButtonStyle_Down") as Style;
                else if (ptype == (int)PriceDataType.UpperLimitPrice)
                    return Func.GetResource("OrderManager_ButtonStyle_UpperLimit") as Style;
                else if (ptype == (int)PriceDataType.LowerLimitPrice)
                    return Func.GetResource("OrderManager_ButtonStyle_LowerLimit") as Style;
                else
                    return Func.GetResource("OrderManager_ButtonStyle_Par") as Style;
            }
           
            else if (area == "4")
            {
                // The background alternates by parity: 0 and 2 give Background1, and 1 and 3 give
                // Background2. A negative odd value yields -1 here, so it also gets Background2.
                if (ptype % 2 == 0)
                    return Func.GetResource("Detail.Background1") as SolidColorBrush;
                else
                    return Func.GetResource("Detail.Background2") as SolidColorBrush;

            }
            else
            {
                if (ptype == (int)PriceDataType.UpperLimitPrice)
                    return Func.GetResource("OM_BG_UpperLimit_Highlight") as SolidColorBrush;
                else if (ptype == (int)PriceDataType.LowerLimitPrice)
                    return Func.GetResource("OM_BG_LowerLimit_Highlight") as SolidColorBrush;
                else
                    return Func.GetResource("OM_BG_Highlight") as SolidColorBrush;
            }
        }
        /// <summary>
        /// This throws on every call, so the converter supports only source-to-target bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
