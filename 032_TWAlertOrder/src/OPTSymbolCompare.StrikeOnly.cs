/*
 * Orders option symbols by the number after the first ".C." marker, so puts and calls sort only by
 * strike.
 */
using System;
using System.Collections.Generic;

namespace TWAlertOrder
{
    public class OPTSymbolCompare : IComparer<string>
    {
        /// <summary>
        /// 比較兩個string
        /// </summary>
        public int Compare(string x, string y)
        {
            // Turning ".P." into ".C." lets one search cover both kinds; "X.P.17000" becomes
            // "X.C.17000", giving "17000".
            string x1 = x.Replace(".P.", ".C.");
            string y1 = y.Replace(".P.", ".C.");

            int i = x1.IndexOf(".C.");
            int j = y1.IndexOf(".C.");

            string xx = x1.Substring(i + ".C.".Length, x1.Length - (i + ".C.".Length));
            string yy = y1.Substring(j + ".C.".Length, y1.Length - (j+".C.".Length));

            // A remainder that is not numeric makes Parse throw.
            double dx = double.Parse(xx);
            double dy = double.Parse(yy);

            return dx.CompareTo(dy);
        }
    }


}
