/*
 * Orders QuoteDataViewModel rows for a grid by one named column, read through the row's string
 * indexer as text. Compare strips the ▲/▼ arrows and a trailing percent sign, then parses what
 * remains as decimals. It compares numbers when either side parses and strings otherwise. Null
 * cells go first and "-" or empty cells go last in both directions; only the final comparison is
 * reversed for descending.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GarviRex;
using TWStockQuote.ViewModels;

namespace TWStockQuote.Views
{
    public class DataGridSmartSorter : IComparer
    {
        // Data fields.
        String _colName;
        /// <summary>
        /// Readable from outside and fixed by the constructor.
        /// </summary>
        public ListSortDirection _direction { get; private set; }

        public DataGridSmartSorter(ListSortDirection direction, String colName)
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
        public int Compare(object x, object y)
        {
            try
            {
                // An argument that is not a QuoteDataViewModel becomes null here. The indexer call
                // then throws, the catch logs it and the pair compares equal.
                QuoteDataViewModel a1 = x as QuoteDataViewModel;
                QuoteDataViewModel a2 = y as QuoteDataViewModel;

                // A null cell sorts first whatever the direction; if both are null, they compare
                // equal.
                if (a1[_colName] == null)
                    return a2[_colName] == null ? 0 : -1;
                if (a2[_colName] == null)
                    return 1;

                // Cells are compared through their ToString text, not their stored type.
                String s1 = a1[_colName].ToString();
                String s2 = a2[_colName].ToString();
                
                // For ShowSpread the arrow is dropped and the sign is lost. "▲0.5" and "▼0.5" both
                // become "0.5" and sort together.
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
                    // For other columns, ▲ is removed and ▼ becomes a minus, so "▼1.2" turns into
                    // "-1.2". Split keeps only the text after the first arrow, up to any second
                    // arrow.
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

                // Whenever a % appears, the last character is removed: "2.5%" becomes "2.5".
                if (s1.Contains("%"))
                {
                    s1 = s1.Remove(s1.Length - 1, 1);
                }
                if (s2.Contains("%"))
                {
                    s2 = s2.Remove(s2.Length - 1, 1);
                }        


                // ShowChangePercent drops its first character when a minus is present. "▼2.5%"
                // therefore ends as "2.5", and percent changes sort by size regardless of sign.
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
                // TryParse uses the current culture and leaves 0 when it fails.
                bool isnum1 = Decimal.TryParse(s1, out num1);
                bool isnum2 = Decimal.TryParse(s2, out num2);

                // A lone "-" or empty text sorts after every other value, whatever the direction.
                // The lone "-" produced by a zero change lands here.
                if (s1.Equals("-") || string.IsNullOrEmpty(s1)) return (s2.Equals("-") || string.IsNullOrEmpty(s2)) ? 0 : 1;
                if (s2.Equals("-") || string.IsNullOrEmpty(s2)) return -1;
                
                 
                // Neither side is numeric, so the culture-sensitive string order is used, reversed
                // for descending.
                if (!isnum1 && !isnum2)
                {
                    if (_direction == ListSortDirection.Ascending)
                        return s1.CompareTo(s2);
                    else
                        return s2.CompareTo(s1);
                } else
                {

                    // Numbers are compared when at least one side parsed. The side that failed
                    // counts as 0, so "n/a" against "5" compares 0 with 5.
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
            // Reached only after an exception, and it treats the pair as equal.
            return 0;
        }

        /// <summary>
        /// Tags the log line with the view, the class and, through CallerMemberName, the calling
        /// member.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            TWStockQuoteModule.WriteLog("[TWStockQuoteView][DataGridSmartSorter]" +
                                        "[" + strCaller + "]" +
                                        strMsg, this, bIsException);
        }
    }
}
