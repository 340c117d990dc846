/*
 * Turns a bound value and a string ConverterParameter into either a GridLength or a Brush for WPF
 * bindings. A null value gives a transparent brush whatever the parameter is. Otherwise the
 * parameter picks a branch, and each named branch unboxes the value as a double. It then returns
 * either a star width, mostly the part of the value above a fixed threshold, or a zero-pixel width
 * that collapses the row or column. Any unnamed parameter falls through to a grey vertical
 * gradient brush. ConvertBack throws, so only source-to-target bindings work.
 */
using System;
using System.Globalization;

using System.Drawing;

using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;

namespace CombatFlash.Converter
{
    #region background
    class BackgroundColorConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The return type depends on the parameter, not on targetType. Width-producing names
        /// return GridLength, the fallback returns a brush, and targetType and culture are never
        /// read.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This check runs before the parameter is looked at, so a null value returns a Brush
            // even for parameter names whose other results are GridLength values.
            if (value == null)
            {
                return System.Windows.Media.Brushes.Transparent;
            }
            else
            {
                // This is a direct cast, so a parameter that is not a string throws
                // InvalidCastException. A null parameter gives a null name, which matches no
                // branch and ends in the gradient fallback.
                string propname = (string)parameter;
                if (propname == "VolumePOC")
                {
                    // Unboxing requires a boxed double. A boxed int or decimal throws
                    // InvalidCastException at this cast and at the matching cast in every later
                    // branch. NaN fails every comparison in this branch and reaches the final
                    // else, which gives zero.
                    double doubleValue = (double)value;
                    if (doubleValue <= 0)
                    {
                        // The single-argument GridLength constructor builds a pixel length. Each
                        // zero result in this converter therefore collapses the target row or
                        // column completely instead of giving it a star share.
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 15)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 14)
                    {
                        // Only values in [14,15) produce a width here, namely the part above 14.
                        // For example, 14.6 gives 0.6*. Math.Abs has no effect because the
                        // difference is already non-negative.
                        return new GridLength(Math.Abs(doubleValue - 14), GridUnitType.Star);
                    }
                    else if (doubleValue >= 13)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 10)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 5)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 4)
                    {
                        // This is the second live band, [4,5). For example, 4.25 gives 0.25*.
                        // Values in (0,4), in [5,14) and from 15 upward all collapse to zero
                        // pixels.
                        return new GridLength(Math.Abs(doubleValue - 4), GridUnitType.Star);
                    }
                    else
                    {
                        return new GridLength(0);
                    }
                }
                else if (propname == "VolumeVA")
                {
                    // This follows the same scheme as VolumePOC with different bands. Only [13,14)
                    // and [3,4) yield a width; everything else collapses.
                    double doubleValue = (double)value;
                    if (doubleValue <= 0)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 15)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 14)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 13)
                    {
                        // Example: 13.4 gives 0.4*.
                        return new GridLength(Math.Abs(doubleValue - 13), GridUnitType.Star);
                    }
                    else if (doubleValue >= 10)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 5)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 4)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 3)
                    {
                        // Example: 3.7 gives 0.7*.
                        return new GridLength(Math.Abs(doubleValue - 3), GridUnitType.Star);
                    }
                    else
                    {
                        return new GridLength(0);
                    }
                }
                else if (propname == "VolumeVWAP")
                {
                    // The live bands here are 15 upward and [5,10).
                    double doubleValue = (double)value;
                    if (doubleValue <= 0)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 15)
                    {
                        // This band has no upper bound. For example, 17.5 gives 2.5*, whereas the
                        // other volume bands always produce widths below 1.
                        return new GridLength(Math.Abs(doubleValue - 15), GridUnitType.Star);
                    }
                    else if (doubleValue >= 14)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 13)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 10)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 5)
                    {
                        // The band [5,10) maps to widths from 0 up to just under 5. For example, 7
                        // gives 2*.
                        return new GridLength(Math.Abs(doubleValue - 5), GridUnitType.Star);
                    }
                    else if (doubleValue >= 4)
                    {
                        return new GridLength(0);
                    }
                    else
                    {
                        return new GridLength(0);
                    }
                }
                else if (propname == "CurrentTradesBack")
                {
                    // Only (0,2) yields a width, equal to the absolute value of 1 minus the value.
                    // Examples: 0.3 gives 0.7*, 1.5 gives 0.5*, and exactly 1 gives 0*.
                    double doubleValue = (double)value;
                    if (doubleValue <= 0)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 3)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 2)
                    {
                        return new GridLength(0);
                    }
                    else
                    {
                        // For 0.3 this gives 0.7*, and CurrentTradesHistogram gives 0.3* for the
                        // same value. Two star columns fed by these two branches therefore split
                        // the cell 70/30.
                        return new GridLength(Math.Abs(1 - doubleValue), GridUnitType.Star);
                    }
                }
                else if (propname == "CurrentTradesBottom")
                {
                    // Only strictly negative input gives a full 1* share. Zero, positive values
                    // and NaN all collapse, because both remaining branches return the same zero
                    // width.
                    double doubleValue = (double)value;
                    if (doubleValue < 0)
                    {
                        return new GridLength(1, GridUnitType.Star);
                    }
                    else if (doubleValue >= 3)
                    {
                        return new GridLength(0);
                    }
                    else
                    {
                        return new GridLength(0);
                    }
                }
                else if (propname == "CurrentTradesLast")
                {
                    // From 3 upward the width is the absolute value of 4 minus the value. For
                    // example, 3.25 gives 0.75*, which complements CurrentTradesHistogram's 0.25*
                    // for the same value, and 5 gives 1*.
                    double doubleValue = (double)value;
                    if (doubleValue <= 0)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 3)
                    {
                        return new GridLength(Math.Abs(1 - (doubleValue - 3)), GridUnitType.Star);
                    }
                    else
                    {
                        return new GridLength(0);
                    }
                }
                else if (propname == "CurrentTradesHighlight")
                {
                    // Only [2,3) yields a width, equal to 3 minus the value. For example, 2.4
                    // gives 0.6*, which complements CurrentTradesHistogram's 0.4*.
                    double doubleValue = (double)value;
                    if (doubleValue <= 0)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 3)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 2)
                    {
                        return new GridLength(Math.Abs(1 - (doubleValue - 2)), GridUnitType.Star);
                    }
                    else
                    {
                        return new GridLength(0);
                    }
                }
                else if (propname == "CurrentTradesHistogram")
                {
                    // Unlike its sibling branches, this one gives a width in every positive range:
                    // the part above 3, the part above 2, or the whole value below 2. Examples:
                    // 3.4 gives 0.4*, 2.4 gives 0.4*, 0.3 gives 0.3*. In [1,2) the whole value is
                    // used, so 1.5 gives 1.5*.
                    double doubleValue = (double)value;
                    if (doubleValue <= 0)
                    {
                        return new GridLength(0);
                    }
                    else if (doubleValue >= 3)
                    {
                        return new GridLength(Math.Abs(doubleValue - 3), GridUnitType.Star);
                    }
                    else if (doubleValue >= 2)
                    {
                        return new GridLength(Math.Abs(doubleValue - 2), GridUnitType.Star);
                    }
                    else
                    {
                        return new GridLength(Math.Abs(doubleValue), GridUnitType.Star);
                    }
                }
                else if (propname == "PowerMeterRatio")
                {
                    double doubleValue = (double)value;
                    // The GridLength constructor rejects NaN and infinite values with
                    // ArgumentException. A ratio computed by dividing by zero would produce such a
                    // value, so these cases become 0* instead.
                    if(double.IsInfinity(doubleValue) || double.IsNaN(doubleValue))
                    {
                        return new GridLength(0, GridUnitType.Star);
                    }
                    return new GridLength(doubleValue, GridUnitType.Star);
                }
                else if (propname == "AlertHistogramBid")
                {
                    // Any positive value becomes its own star weight. If the bid and ask results
                    // size columns in one grid, inputs of 3 and 1 give the bid column three
                    // quarters of the space.
                    double doubleValue = (double)value;
                    if (doubleValue <= 0)
                    {
                        return new GridLength(0);
                    }
                    else
                    {
                        return new GridLength(Math.Abs(doubleValue), GridUnitType.Star);
                    }
                }
                else if (propname == "AlertHistogramAsk")
                {
                    double doubleValue = (double)value;
                    if (doubleValue <= 0)
                    {
                        return new GridLength(0);
                    }
                    else
                    {
                        return new GridLength(Math.Abs(doubleValue), GridUnitType.Star);
                    }
                }
                else if (propname == "AlertBottom")
                {
                    // This mirrors CurrentTradesBottom: a 1* share comes back only for strictly
                    // negative input.
                    double doubleValue = (double)value;
                    if (doubleValue < 0)
                    {
                        return new GridLength(1, GridUnitType.Star);
                    }
                    else
                    {
                        return new GridLength(0);
                    }
                }
                else if (propname == "AlertBack")
                {
                    // Positive values pass through unchanged as star weights. For example, 2.5
                    // gives 2.5*.
                    double doubleValue = (double)value;
                    if (doubleValue <= 0)
                    {
                        return new GridLength(0);
                    }
                    else
                    {
                        return new GridLength(doubleValue, GridUnitType.Star);
                    }
                }
                else
                {
                    // This is the fallback for any unnamed or null parameter. It draws a vertical
                    // gradient from light grey (211) at top and bottom to a darker grey (180) at
                    // mid-height, and builds a new brush on every call.
                    return new LinearGradientBrush
                    {
                        StartPoint = new System.Windows.Point(0.0, 0.0),
                        EndPoint = new System.Windows.Point(0.0, 1.0),
                        GradientStops =
                        {
                            new GradientStop(System.Windows.Media.Color.FromRgb(211, 211, 211), 0.0),
                            new GradientStop(System.Windows.Media.Color.FromRgb(180, 180, 180), 0.5),
                            new GradientStop(System.Windows.Media.Color.FromRgb(211, 211, 211), 1.0)
                        }
                    };
                }


            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any binding mode that pushes a value from target back to source, such as TwoWay or
            // OneWayToSource, reaches this exception.
            throw new NotImplementedException();
        }
    }
    #endregion background
}
