/*
 * Produces the signed change from ReferencePrice as text: ▲ with the formatted difference when
 * above, ▼ with minus signs removed when below. The price comes from the first series-info item's
 * Y value, or from lLastPrice when the collection is empty. The owner sets both prices and Symbol.
 * A ReferencePrice of long.MinValue blanks the output, and an exception gives "**".
 */
using I4Framework;
using SciChart.Charting.Model.ChartData;
using System;
using System.Collections.ObjectModel;
using System.Windows.Data;
using TCoreAPI;

namespace TWTickTrend
{
    // Binding現價與基礎價的差異
    public class UpDownConverter : IValueConverter
    {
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

        public UpDownConverter()
        {
            referencePrice = 0;
            // The empty-collection path subtracts these fields directly, so its output reflects
            // real prices only after the owner has assigned both.
            _lLastPrice = long.MinValue;
        }

        long referencePrice;
        private string symbol;
        private long _lLastPrice;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (referencePrice != long.MinValue)
                {
                    // A null or wrong-type value leaves this null; Count then throws and the
                    // result is "**".
                    ObservableCollection<SeriesInfo> anotherCollection = value as ObservableCollection<SeriesInfo>;
                    if (anotherCollection.Count > 0)
                    {
                        var x = anotherCollection[0];

                        // E.g. ReferencePrice 10000 and a Y value of 10050 give 50, shown as "▲"
                        // plus the display of 50. A Y value of 9980 gives -20, shown as "▼" plus
                        // the display with its minus removed.
                        long longValue = (long)x.YValue - ReferencePrice;

                        Util.ConvertToDisplay2(Symbol, ((long)x.YValue - ReferencePrice), true, 0);

                        if (longValue > 0)
                        {
                            return string.Format("▲{0}", Util.ConvertToDisplay2(Symbol, longValue, true, 0));
                        }
                        else if (longValue < 0)
                        {
                            // Replace removes every '-', so the arrow alone carries the sign.
                            return string.Format("▼{0}", Util.ConvertToDisplay2(Symbol, longValue, true, 0).Replace("-", ""));
                        }
                        else
                        {
                            // A zero difference on the point path shows the formatted zero, while
                            // the empty-collection path below shows "-" instead.
                            return Util.ConvertToDisplay2(Symbol, ((long)x.YValue - ReferencePrice), true, 0);
                        }
                    }

                    long anotherValue = lLastPrice - referencePrice;

                    Util.ConvertToDisplay2(Symbol, lLastPrice - referencePrice, true, 0);

                    if (anotherValue > 0)
                    {
                        return string.Format("▲{0}", Util.ConvertToDisplay2(Symbol, anotherValue, true, 0));
                    }
                    else if (anotherValue < 0)
                    {
                        return string.Format("▼{0}", Util.ConvertToDisplay2(Symbol, anotherValue, true, 0).Replace("-", ""));
                    }
                    else
                    {
                        return "-";
                    }
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.系統, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return "**";
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
