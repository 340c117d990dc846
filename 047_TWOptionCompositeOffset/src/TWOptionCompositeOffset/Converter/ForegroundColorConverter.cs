/*
 * Picks a foreground brush for WPF bindings from a bound value, and the converter parameter
 * selects the rule. Parameter "5" parses the value as a decimal and colours it by its sign. "1"
 * maps market flags, including the limits, and "3" maps Up and Down to buy and sell brushes. "4"
 * checks the raw values 0 and 1, and any other parameter gives highlight brushes. Every lookup
 * goes through Func.GetResource by key.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using I4Framework;

namespace TWOptionCompositeOffset.Converter
{
    class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A parameter that is not a string throws on this cast; null is allowed and ends in
            // the highlight branch.
            string para = (string)parameter;

            // Last字段
            if (para == "5")
            {
                decimal count = 0;

                // Text that does not parse leaves count at 0 and so gets the par brush. For
                // example, "abc" gives par, "1.5" gives up and "-2" gives down. A null value
                // throws on ToString.
                decimal.TryParse(value.ToString(), out count);

                // A value equal to long.MinValue is treated like zero and gets the par brush
                // rather than the down brush.
                if (count == long.MinValue)
                    return Func.GetResource("TWOptionCompositeOffset_FG_Par") as System.Windows.Media.SolidColorBrush;
                else if (count > 0)
                    return Func.GetResource("TWOptionCompositeOffset_FG_Up") as System.Windows.Media.SolidColorBrush;
                else if (count < 0)
                    return Func.GetResource("TWOptionCompositeOffset_FG_Down") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("TWOptionCompositeOffset_FG_Par") as System.Windows.Media.SolidColorBrush;
            }

            // Only parameters other than "5" reach this cast, and they need the value to be a
            // boxed int.
            int type = (int)value;

            // 價格/漲跌:1
            if (para == "1")
            {
                if (type == (int)MarketFlag.Par)
                    return Func.GetResource("TWOptionCompositeOffset_FG_Par") as System.Windows.Media.SolidColorBrush;
                else if (type == (int)MarketFlag.Up)
                    return Func.GetResource("TWOptionCompositeOffset_FG_Up") as System.Windows.Media.SolidColorBrush;
                else if (type == (int)MarketFlag.Down)
                    return Func.GetResource("TWOptionCompositeOffset_FG_Down") as System.Windows.Media.SolidColorBrush;
                else if (type == (int)MarketFlag.UpperLimit)
                    return Func.GetResource("TWOptionCompositeOffset_FG_UpperLimit") as System.Windows.Media.SolidColorBrush;
                else if (type == (int)MarketFlag.LowerLimit)
                    return Func.GetResource("TWOptionCompositeOffset_FG_LowerLimit") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("TWOptionCompositeOffset_FG_Par") as System.Windows.Media.SolidColorBrush;
            }
            // 2-買賣權:3
            else if (para == "3")
            {
                // Limit flags are not matched here, so UpperLimit and LowerLimit get the par
                // brush.
                if (type == (int)MarketFlag.Par)
                    return Func.GetResource("TWOptionCompositeOffset_FG_Par") as System.Windows.Media.SolidColorBrush;
                else if (type == (int)MarketFlag.Up)
                {
                    Func.GetResource("TWOptionCompositeOffset_FG_Buy");
                    return Func.GetResource("TWOptionCompositeOffset_FG_Buy") as System.Windows.Media.SolidColorBrush;
                }
                else if (type == (int)MarketFlag.Down)
                    return Func.GetResource("TWOptionCompositeOffset_FG_Sell") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("TWOptionCompositeOffset_FG_Par") as System.Windows.Media.SolidColorBrush;
            }
            // 3-庫存:4
            else if (para == "4")
            {
                // This branch tests the literals 0 and 1 rather than MarketFlag values, and any
                // other number gets the shared DataGridFG brush.
                if (type == 0)
                    return Func.GetResource("TWOptionCompositeOffset_FG_Up") as System.Windows.Media.SolidColorBrush;
                else if (type == 1)
                    return Func.GetResource("TWOptionCompositeOffset_FG_Down") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("DataGridFG") as System.Windows.Media.SolidColorBrush;
            }
            else
            {
                // A null parameter or any unlisted string lands here, and only Up and Down have
                // their own highlight brushes.
                if (type == (int)MarketFlag.Up)
                    return Func.GetResource("TWOptionCompositeOffset_FG_Up_Highlight") as System.Windows.Media.SolidColorBrush;
                else if (type == (int)MarketFlag.Down)
                    return Func.GetResource("TWOptionCompositeOffset_FG_Down_Highlight") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("TWOptionCompositeOffset_FG_Highlight") as System.Windows.Media.SolidColorBrush;

            }
        }

        /// <summary>
        /// Converting back is not supported and throws NotImplementedException, so the converter
        /// only works one way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
