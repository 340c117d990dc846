/*
 * Orders QuoteDataViewModel rows by the cell named in the constructor, for use as an IComparer
 * when sorting. Arrow marks and a trailing percent sign are stripped so cells compare by their
 * numbers, and text is compared as strings when neither side parses. Null cells come first and a
 * lone dash comes last, whichever direction is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TWStockSpread.ViewModels;
using System.ComponentModel;
using System.Collections;

namespace TWStockSpread.Views
{
    public class SmartSorter : IComparer
    {
        private string _colName;
        public ListSortDirection _direction { get; private set; }

        public SmartSorter(ListSortDirection direction, string colName)
        {
            _direction = direction;
            _colName = colName;
        }

        public int Compare(object x, object y)
        {
            QuoteDataViewModel t = x as QuoteDataViewModel;
            QuoteDataViewModel t1 = y as QuoteDataViewModel;

            // A null cell sorts first; two null cells compare as equal.
            if (t[_colName] == null)
                return t1[_colName] == null ? 0 : -1;
            if (t1[_colName] == null)
                return 1;

            string str1 = t[_colName].ToString();
            string str2 = t1[_colName].ToString();

            // Text after the up arrow is kept as a positive value and text after the down arrow
            // gets a minus sign: "▲1.25%" becomes "1.25" and "▼0.5%" becomes "-0.5" once the last
            // character is removed below.
            if(str1.Contains("▲"))
            {
                str1 = str1.Split('▲')[1];
            }
            else if(str1.Contains("▼"))
            {
                str1 = "-" + str1.Split('▼')[1];
            }

            if (str1.Contains("%"))
            {
                str1 = str1.Remove(str1.Length - 1, 1);
            }

            if (str2.Contains("▲"))
            {
                str2 = str2.Split('▲')[1];
            }
            else if (str2.Contains("▼"))
            {
                str2 = "-" + str2.Split('▼')[1];
            }

            if (str2.Contains("%"))
            {
                str2 = str2.Remove(str2.Length - 1, 1);
            }

            decimal decada, decada1;
            bool isNumber = Decimal.TryParse(str1, out decada);
            bool isNumber1 = Decimal.TryParse(str2, out decada1);

            if (str1.Equals("-"))
                return str2.Equals("-") ? 0 : 1;
            if (str2.Equals("-"))
                return -1;
            // When only one side parses, the other keeps the decimal default of 0 and the numeric
            // comparison below is used.
            if (!isNumber && !isNumber1)
            {
                if (_direction == ListSortDirection.Ascending)
                {
                    return str1.CompareTo(str2);
                }
                else
                {
                    return str2.CompareTo(str1);
                }
            }
            if (_direction == ListSortDirection.Ascending)
            {
                return decada.CompareTo(decada1);
            }
            else
            {
                return decada1.CompareTo(decada);
            }
        }
    }
}
