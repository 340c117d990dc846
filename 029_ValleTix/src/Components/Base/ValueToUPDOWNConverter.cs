/*
 * Converts values stored as longs scaled by 1e10 into arrow-prefixed display text, and parses such
 * text back into a scaled double. Positive values get ▲, negative ones ▼ and zero no arrow; the
 * binding parameter must be the main control that supplies the symbol and tick text.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TCoreAPI;

namespace ValleTix.Components.Base
{
    public class ValueToUPDOWNConverter : IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || (value is string && value.ToString() == ""))
            {
                return 0;
            }

            // Plain numbers parse once spaces and arrows are trimmed from both ends: "▲1.25"
            // becomes 1.25e10.
            if (value is string)
            {
                //▼▲ 상하
                string cv = value.ToString().Trim(new char[] { ' ', '▲', '▼' });
                double d = 0;
                if (double.TryParse(cv, out d))
                {
                    return d * 1e10;
                }
                int cast1 = 0;
                int cast2 = 0;
                int cast3 = 0;
                // Other text is read as a mixed fraction: "12 3/8" gives (12 + 3/8) × 1e10 =
                // 1.2375e11, and "3/8" gives 0.375e10.
                string[] dt = value.ToString().Trim(new char[] { '▲', '▼' }).Trim().Split(' ');
                if (dt.Length == 1)
                {
                    string[] fcs = dt[0].Split('/');
                    if (fcs.Length < 2)
                    {
                        return 0;
                    }
                    int.TryParse(fcs[0], out cast2);
                    // A single token with no slash yields 0, and a zero or unparsed
                    // denominator divides by zero.
                    int.TryParse(fcs[1], out cast3);
                    return (cast1 + cast2 * 1.0 / (cast3 * 1.0)) * 1e10;
                }
                else if (dt.Length == 2)
                {
                    int.TryParse(dt[0], out cast1);
                    string[] fcs = dt[1].Split('/');
                    int.TryParse(fcs[0], out cast2);
                    int.TryParse(fcs[1], out cast3);
                    return (cast1 + cast2 * 1.0 / (cast3 * 1.0)) * 1e10;
                }
            }
            else
            {
                return 0;
            }
            // Reached by text with more than two space-separated parts, such as "1 2 3/4".
            throw new InvalidOperationException("Unsupported type [" + value.GetType().Name + "]");
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) { return "-"; }
            if (value is long)
            {
                string s = "";

                // Without the parameter there is no symbol or tick, so the text is empty.
                if (parameter == null)
                { return ""; }

                if ((long)value > 0)
                {
                    s = "▲";
                }
                else if ((long)value < 0)
                {
                    s = "▼";
                }

                string sst_CODE =((Controller.MainControlInterface)parameter).TC_Symbol;
                // Decimal places come from the tick text before the first ';': a tick text
                // starting "0.25;" gives 4 − 1 − 1 = 2 places, and one with no dot gives 0.
                string[] ts = ((Controller.MainControlInterface)parameter).TC_GetTickValue.ToString().Split(';');
                int tsd = 0;
                if (ts[0].IndexOf('.') != -1)
                { tsd = ts[0].Length - ts[0].IndexOf('.') - 1; }

                // With no symbol the value is simply unscaled, so 12500000000 shows as "▲1.25";
                // otherwise ConvertToDisplay2 formats it with tsd.
                if (string.IsNullOrEmpty(sst_CODE))
                {
                    return s + ((long)value / 1e10).ToString();
                }
                else
                    return s + Util.ConvertToDisplay2(sst_CODE, ((long)value), true,tsd);
                
            }
            else if (value is int)
            {
                // ints are shown as they are, without an arrow.
                return value.ToString();
            }
            return "-";
        }
    }
}
