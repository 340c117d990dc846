/*
 * Generic IComparer<object> counterpart of DataGridSmartSorter; it orders QuoteDataViewModel rows
 * by one column named at construction. Cell text is normalized first: arrows are removed or turned
 * into a minus, a trailing percent is cut, and ShowChangePercent is made unsigned. The text is
 * then compared as decimals when either side parses, otherwise as strings. Null cells lead and "-"
 * or empty cells trail regardless of _direction, which only reverses the final comparison.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;  // ListSortDirection 
using System.Runtime.CompilerServices;
using System.Windows;
using TWStockQuote.ViewModels;

namespace TWStockQuote.Views
{
    public class SmartSorter : IComparer<Object>
    {
        // Data fields.
        String _colName;

        /// <summary>
        /// Set once in the constructor and only read afterwards.
        /// </summary>
        public ListSortDirection _direction { get; private set; }

        public SmartSorter(ListSortDirection direction, String colName)
        {
            try
            {
                _direction = direction;
                _colName = colName;
            }
            catch (Exception e)
            {
                this.WriteLog(string.Format("{0}", e), bIsException: true);
            }            
        }

        // The method to carry out the comparisons.
        public int Compare(Object x, Object y)
        {
            try
            {
                // A non-row argument yields null, and the indexer access below then throws. The
                // catch turns that into a logged 0.
                QuoteDataViewModel a1 = x as QuoteDataViewModel;
                QuoteDataViewModel a2 = y as QuoteDataViewModel;
                
                // Null cells sort first in either direction; two null cells are equal.
                if (a1[_colName] == null && a2[_colName] == null)
                    return 0;
                if (a1[_colName] == null)
                    return -1;
                if (a2[_colName] == null)
                    return 1;
                
                String s1 = a1[_colName].ToString();
                String s2 = a2[_colName].ToString();

                // ShowSpread compares magnitudes only: "▼0.8" becomes "0.8", the same as "▲0.8".
                if (_colName.Equals("ShowSpread"))
                {
                    if (s1.Contains("▲"))
                    {
                        s1 = s1.Split('▲')[1];
                    }
                    else if (s1.Contains("▼"))
                    {
                        s1 = (s1.Split('▼')[1] );
                    }
                    if (s2.Contains("▲"))
                    {
                        s2 = s2.Split('▲')[1];
                    }
                    else if (s2.Contains("▼"))
                    {
                        s2 = (s2.Split('▼')[1]);
                    }
                }
                else
                {
                    // Any other column keeps direction as a sign: "▲3" becomes "3" and "▼3"
                    // becomes "-3".
                    if (s1.Contains("▲"))
                    {
                        s1 = s1.Split('▲')[1];
                    }
                    else if (s1.Contains("▼"))
                    {
                        s1 = "-" + s1.Split('▼')[1];
                    }
                    if (s2.Contains("▲"))
                    {
                        s2 = s2.Split('▲')[1];
                    }
                    else if (s2.Contains("▼"))
                    {
                        s2 = "-" + s2.Split('▼')[1];
                    }
                }

                // Removes the final character whenever the text contains %, so "-1.25%" becomes
                // "-1.25".
                if (s1.Contains("%"))
                {
                    s1 = s1.Remove(s1.Length - 1, 1);
                }
                if (s2.Contains("%"))
                {
                    s2 = s2.Remove(s2.Length - 1, 1);
                }

                // Removing the first character of any text that contains a minus turns "-1.25"
                // into "1.25". Percent changes are therefore ordered by absolute size.
                if (_colName.Equals("ShowChangePercent"))
                {
                    if (s1.Contains("-"))
                    {
                        s1 = s1.Remove(0, 1);
                    }
                    if (s2.Contains("-"))
                    {
                        s2 = s2.Remove(0, 1);
                    }
                }
                Decimal num1, num2;
                // Each result is 0 with a false flag when its text does not parse in the current
                // culture.
                bool isnum1 = Decimal.TryParse(s1, out num1);
                bool isnum2 = Decimal.TryParse(s2, out num2);
                
                // Placeholder cells, "-" or empty, are equal to each other and sort after all real
                // values in both directions.
                if ((s1.Equals("-") || string.IsNullOrEmpty(s1)) && (s2.Equals("-") || string.IsNullOrEmpty(s2))) return 0;
                if (s1.Equals("-") || string.IsNullOrEmpty(s1)) return 1;
                if (s2.Equals("-") || string.IsNullOrEmpty(s2)) return -1;
                
                // Only when both sides fail to parse are the texts compared as culture-sensitive
                // strings.
                if (!isnum1 && !isnum2)
                {
                    if (_direction == ListSortDirection.Ascending)
                        return s1.CompareTo(s2);
                    else
                        return s2.CompareTo(s1);
                }
                else
                {

                    // If just one side parsed, the other is compared as 0.
                    if (_direction == ListSortDirection.Ascending)
                        return (num1.CompareTo(num2));
                    else
                        return (num2.CompareTo(num1));
                }
            }
            catch (Exception e)
            {
                this.WriteLog(string.Format("{0}", e), bIsException: true);
            }
            // Only reached when the try block threw; the pair is then reported as equal.
            return 0;
        }

        /// <summary>
        /// The log line carries the view tag, the class tag and the caller's member name.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            TWStockQuoteModule.WriteLog("[TWStockQuoteView][SmartSorter]" +
                                        "[" + strCaller + "]" +
                                        strMsg, this, bIsException);
        }
    }
}
