/*
 * Orders option symbol strings so that FutureSelector can list strikes in order. Null or empty
 * strings sort first. Seven-part symbols are ordered by their first five parts as ordinal text,
 * then puts before calls within one prefix, then by numeric strike.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TWAlertOrder
{
    public class OPTSymbolCompare : Comparer<string>
    {
        public override int Compare(string x, string y)
        {
            // The default of 1 is what a pair with the same prefix gets when their flags differ
            // and x's flag is neither 'C' nor 'P'.
            int result = 1;

            if (string.IsNullOrEmpty(x))
            {
                if (string.IsNullOrEmpty(y))
                {
                    result = 0;
                }
                else
                {
                    result = -1;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(y))
                {
                    result = 1;
                }
                else
                {
                    //1.TC.O.TX.TAIEX.200601.C.5850
                    //2.TC.O.TX.TAIEX.200601.P.5850
                    //3.TC.O.BRF.TBR.200612.C.74
                    //4.TC.O.BRF.TBR.200612.P.74
                    //5.TC.O.BRF.TBR.200801.C.75
                    //6.TC.O.BRF.TBR.200801.P.75
                    //7.TC.O.BRF.TBR.201006.C.77
                    //8.TC.O.BRF.TBR.201006.P.77
                    //9.TC.O.BRF.EUREX.201006.C.100
                    //10.TC.O.BRF.EUREX.201006.P.100
                    //11.TC.O.BRF.EUREX.201007.C.100
                    //12.TC.O.BRF.EUREX.201007.P.100

                    string[] TX = x.Split('.');
                    string[] TY = y.Split('.');

                    // Any pair whose part counts differ, or that does not have exactly seven parts
                    // each, gives -1.
                    if (TX.Length != TY.Length)
                    {
                        result = -1;
                    }
                    else if (TX.Length == 7 && TY.Length == 7)
                    {
                        // Part 5 is the put/call flag, part 6 the strike, and parts 0 to 4 make
                        // the prefix.
                        string tmpPCX = TX[5];
                        string tmpPCY = TY[5];

                        string prefix = TX[0] + "." + TX[1] + "." + TX[2] + "." + TX[3] + "." + TX[4];

                        string cpPrefix = TY[0] + "." + TY[1] + "." + TY[2] + "." + TY[3] + "." + TY[4];

                        if (prefix.Equals(cpPrefix))
                        {
                            if (tmpPCX.Equals(tmpPCY))
                            {
                                int realPointX = 0;
                                int realPointY = 0;

                                string strStrikPriceX = TX[6];
                                // Only the first '-' is removed before parsing, so '12-5' parses
                                // as 125, while '1-2-3' becomes '12-3', fails to parse and counts
                                // as 0.
                                int FixX = strStrikPriceX.IndexOf('-');
                                if (FixX > -1)
                                {
                                    string p1 = strStrikPriceX.Substring(0, FixX);
                                    string p2 = strStrikPriceX.Substring(FixX + 1, strStrikPriceX.Length - FixX - 1);
                                    strStrikPriceX = p1 + p2;
                                }

                                int.TryParse(strStrikPriceX, out realPointX);


                                string strStrikPriceY = TY[6];
                                int FixY = strStrikPriceY.IndexOf('-');
                                if (FixY > -1)
                                {
                                    string p1 = strStrikPriceY.Substring(0, FixY);
                                    string p2 = strStrikPriceY.Substring(FixY + 1, strStrikPriceY.Length - FixY - 1);
                                    strStrikPriceY = p1 + p2;
                                }
                                int.TryParse(strStrikPriceY, out realPointY);

                                // The result is the plain difference of the two strikes: 100
                                // against 95 gives 5, and equal strikes give 0.
                                result = (realPointX - realPointY);
                            }
                            else
                            {
                                // With the same prefix and different flags, x 'C' gives 1 and x
                                // 'P' gives -1, so puts sort before calls.
                                if (tmpPCX.Equals("C"))
                                {
                                    result = 1;
                                }
                                else if (tmpPCX.Equals("P"))
                                {
                                    result = -1;
                                }
                            }
                        }
                        else
                        {
                            // Different prefixes are ordered by their ordinal text, so product
                            // and month decide the order before strike.
                            result = string.CompareOrdinal(prefix, cpPrefix);
                        }
                    }
                    else
                    {
                        result = -1;
                    }
                }
            }

            return result;
        }
    }
}
