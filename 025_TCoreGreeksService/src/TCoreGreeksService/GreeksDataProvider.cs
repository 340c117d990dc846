/*
 * Requests option greeks and profit-and-loss figures for a list of symbols and gathers them into a
 * map of symbol, then price gap, then results. Callers fill the symbol list with AddSymbol and
 * then call GetGreeksAndPnlAsync. That method sends the settings as JSON, subscribes each symbol
 * and blocks until every symbol has an entry in the result map, then unsubscribes all of them.
 * Meanwhile quote callbacks pass through OnQuoteDataSyn and OnQuoteData into QuoteDataHandler,
 * which decodes each message and writes into that same shared result map, which is what ends the
 * wait.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;

namespace TCoreGreeksService
{
    internal partial class GreeksDataProvider : IGreeksDataProvider, IDisposable
    {
        private readonly LormeLinAdvAPILib.QuoteAdvAPI m_objQuoteAdvAPI;
        private readonly GarviRex.LormeLinAPIEx m_objQuoteAPIEx;

        /// <summary>
        /// m_strGreeksType doubles as a filter: OnQuoteData ignores any greeks message whose
        /// GreeksType differs from it.
        /// </summary>
        private string m_strGreeksType, m_strEndDate, m_strCurrentDate;
        private readonly int m_iCount;
        private readonly decimal m_dTargetPrice, m_dInterval, m_dChgIV;
        private readonly double m_dIV;

        public string CurrentDate { get { return m_strCurrentDate; } }
        public string EndDate { get { return m_strEndDate; } }
        public int Count { get { return m_iCount; } }
        public decimal ChgIV { get { return m_dChgIV; } }
        public decimal TargetPrice { get { return m_dTargetPrice; } }
        public decimal Interval { get { return m_dInterval; } }
        public double IV { get { return m_dIV; } }

        /// <summary>
        /// m_arrSymbol holds the symbols requested by callers, while m_arrSubSymbol holds those
        /// actually subscribed, which UnSubAllGreeks empties after each request.
        /// </summary>
        private List<string> m_arrSymbol;
        private List<string> m_arrSubSymbol;

        /// <summary>
        /// Maps symbol to gap to decoded data; a fresh map is created on each GetGreeksAndPnlAsync
        /// call, and its count is what the wait loop compares.
        /// </summary>
        private Dictionary<string, Dictionary<decimal, PositionAnalyzerData>> m_mapResult;

        /// <summary>
        /// The modified-fields argument is dropped; only type and payload matter downstream.
        /// </summary>
        private void OnQuoteDataSyn(int lSymbolType, int lDataType, object lpDispData, string bstrModifiedFields)
        {
            OnQuoteData(lSymbolType, lDataType, lpDispData);
        }

        //根據lDataType取得相對應的資料
        private void OnQuoteData(int SymbolType, int DataType, object QuoteData)
        {
            if (DataType != (int)GarviRex.emAPIQuoteDataType.DATA_TYPE_GREEKS_RECV)
            {
                return;
            }

            // The cast runs only after the data-type check, so only greeks payloads reach it.
            var tmpQuote = (GarviRex.OptionGreeks)QuoteData;

            if (string.IsNullOrEmpty(tmpQuote.GreeksType) || tmpQuote.GreeksType != m_strGreeksType)
            {
                return;
            }


            WriteLog("OnQuoteData() Symbol:" + tmpQuote.Symbol + ", GreeksType:" + tmpQuote.GreeksType);


            QuoteDataHandler(tmpQuote);
        }

        /// <summary>
        /// Reads the payload as consecutive blocks of ten slots, one block per price gap. Slot 0 is
        /// unused, 1 to 5 are first-order greeks, 6 is current PNL, 8 is underlying price and 9 is
        /// forward PNL. Slot 7 is skipped. Decoding continues while the next block's slot 8 is
        /// nonzero.
        /// </summary>
        private void QuoteDataHandler(GarviRex.OptionGreeks objQuote)
        {
            Dictionary<decimal, PositionAnalyzerData> m_mapGreeks = new Dictionary<decimal, PositionAnalyzerData>();

            int iStartIndex = 0;
            const int iNPos = 3000;
            decimal dGap = decimal.Zero;

            // Gaps run 0, +I, -I, +2I, -2I and so on; with Interval 0.5 the keys are 0, 0.5, -0.5,
            // 1.0, -1.0. The keys stay distinct only while m_dInterval is nonzero, because Add
            // throws on a repeated key.
            do
            {
                var data = new PositionAnalyzerData();
                data.Symbol = objQuote.Symbol;
                data.GapPercent = dGap;

                for (int i = 0; i < 10; i++)
                {
                    if (i == 0)
                    {
                        // The block is stored before its fields are filled; later assignments land
                        // in the same object because it is a reference type.
                        m_mapGreeks.Add(dGap, data);

                        // The gap is advanced here for the next block; this block has already
                        // captured its own gap in GapPercent.
                        if (dGap == decimal.Zero)
                        {
                            dGap = m_dInterval;
                        }
                        else if (dGap > decimal.Zero)
                        {
                            dGap = dGap * decimal.MinusOne;
                        }
                        else
                        {
                            dGap = dGap * decimal.MinusOne + m_dInterval;
                        }
                        continue;
                    }

                    long lValue = objQuote.GetValueFromIndex(iStartIndex + i);
                    // The block's second-order measures sit iNPos slots after its own.
                    long lValue3K = objQuote.GetValueFromIndex(iStartIndex + iNPos + i);

                    switch (i)
                    {
                        case 6:
                            data.CurrentPNL = GetGoodNumber(lValue, 10000000000);
                            break;
                        case 9:
                            data.ForwardPNL = GetGoodNumber(lValue, 10000000000);
                            break;
                        case 8:
                            // A zero underlying price in the first block means the message carries
                            // no usable data. The symbol then gets an empty result, unless it has
                            // one already, so the wait in GetGreeksAndPnlAsync still ends; a later
                            // message with data replaces it.
                            if (lValue == 0)
                            {
                                if (iStartIndex != 0)
                                {
                                    break;
                                }
                                else
                                {
                                    m_mapResult.TryAdd(objQuote.Symbol, new Dictionary<decimal, PositionAnalyzerData>());
                                    return;
                                }
                            }
                            data.UnderlyingPrice = GetGoodNumber(lValue, 10000000000);
                            break;
                        case 1:
                            // Delta uses a scale of 1e12, unlike the 1e10 used elsewhere, so a raw
                            // 500000000000 gives 0.5.
                            data.Delta = GetGoodNumber(lValue, 1000000000000);
                            data.Charm = GetGoodNumber(lValue3K, 10000000000);
                            break;
                        case 2:
                            data.Gamma = GetGoodNumber(lValue, 10000000000);
                            data.Vanna = GetGoodNumber(lValue3K, 10000000000);
                            break;
                        case 3:
                            data.Vega = GetGoodNumber(lValue, 10000000000);
                            data.Vomma = GetGoodNumber(lValue3K, 10000000000);
                            break;
                        case 4:
                            data.Theta = GetGoodNumber(lValue, 10000000000);
                            data.Speed = GetGoodNumber(lValue3K, 10000000000);
                            break;
                        case 5:
                            data.Rho = GetGoodNumber(lValue, 10000000000);
                            data.Zomma = GetGoodNumber(lValue3K, 10000000000);
                            break;
                    }
                }

                iStartIndex += 10;
            } while (objQuote.GetValueFromIndex(iStartIndex + 8) != 0);

            WriteLog("QuoteDataHandler() obtain data");

            // Replacing rather than adding lets a later full message overwrite an empty
            // placeholder that was set for this symbol.
            m_mapResult[objQuote.Symbol] = m_mapGreeks;

        }

        /// <summary>
        /// Subscribes at most once per symbol until UnSubAllGreeks clears the list.
        /// </summary>
        private void SubGreeks(string strSymbol)
        {
            if (!m_arrSubSymbol.Contains(strSymbol))
            {
                m_arrSubSymbol.Add(strSymbol);

                WriteLog("SubGreeks() symbol:" + strSymbol + ", greeksType:" + m_strGreeksType);

                TCoreAPI.Quote.SubGreeks(m_objQuoteAPIEx, strSymbol, m_strGreeksType);
            }
        }

        private void UnSubAllGreeks()
        {
            foreach (var item in m_arrSubSymbol)
            {
                WriteLog("UnSubAllGreeks() symbol:" + item + ", greeksType:" + m_strGreeksType);

                TCoreAPI.Quote.UnSubGreeks(m_objQuoteAPIEx, item, m_strGreeksType);
            }

            // Clearing the list lets the next request subscribe the same symbols again.
            m_arrSubSymbol.Clear();
        }

        /// <summary>
        /// Both long.MinValue and 0 come back as zero; otherwise the raw integer is divided by the
        /// scale, for example 12345000000 / 1e10 = 1.2345.
        /// </summary>
        private decimal GetGoodNumber(long number, long factor)
        {
            if (number == long.MinValue || number == 0)
            {
                return decimal.Zero;
            }

            return (decimal)number / (decimal)factor;
        }


        /// <summary>
        /// Builds compact JSON for the request, with the symbols joined by semicolons (A and B give
        /// "A;B"), and hands it to the quote API.
        /// </summary>
        private void SetGreeksSetting(List<string> arrSymbol)
        {
            JObject objSetting = new JObject();
            objSetting["RequestFunc"] = "Position";
            objSetting["GreeksType"] = m_strGreeksType;
            objSetting["ChgIV"] = m_dChgIV;
            objSetting["IV"] = m_dIV;
            objSetting["TargetPrice"] = m_dTargetPrice;
            objSetting["CurrentDate"] = m_strCurrentDate;
            objSetting["EndDate"] = m_strEndDate;
            objSetting["Count"] = m_iCount;
            objSetting["Interval"] = m_dInterval;
            objSetting["SubSymbol"] = string.Join(";", arrSymbol);

            string strSetting = objSetting.ToString(Formatting.None);

            m_objQuoteAdvAPI.SetCustomGreeksSetting(strSetting);

            WriteLog("SetGreeksSetting() " + strSetting);
        }

        public void AddSymbol(string strSymbol)
        {
            if (!m_arrSymbol.Contains(strSymbol))
            {
                m_arrSymbol.Add(strSymbol);
            }
        }

        /// <summary>
        /// Only the requested list is emptied; subscriptions are already cleared at the end of each
        /// request.
        /// </summary>
        public void Clear()
        {
            m_arrSymbol.Clear();
        }

        /// <summary>
        /// Despite the name, this call is synchronous and blocks the caller. The settings are sent
        /// before any subscription, and the result map is reset before subscribing so that
        /// callbacks write into the new map. With an empty symbol list the wait ends at once and an
        /// empty map is returned.
        /// </summary>
        public Dictionary<string, Dictionary<decimal, PositionAnalyzerData>> GetGreeksAndPnlAsync()
        {
            SetGreeksSetting(m_arrSymbol);


            m_mapResult = new Dictionary<string, Dictionary<decimal, PositionAnalyzerData>>();

            for (int i = 0; i < m_arrSymbol.Count; i++)
            {
                SubGreeks(m_arrSymbol[i]);
            }

            //等到最後所有的symbol都拿到結果才離開
            SpinWait.SpinUntil(() => m_arrSymbol.Count == m_mapResult.Count);

            UnSubAllGreeks();


            return m_mapResult;
        }

        public static bool operator ==(GreeksDataProvider greeksDataProvider, GreeksDataProvider other)
        {
            // object.Equals returns true for the same reference or when both are null, and
            // otherwise calls the first operand's Equals.
            return object.Equals(greeksDataProvider, other);
        }

        public static bool operator !=(GreeksDataProvider greeksDataProvider, GreeksDataProvider other)
        {
            return !(greeksDataProvider == other);
        }

        /// <summary>
        /// The flag chooses the Fatal level over Info, and each message is prefixed with the
        /// runtime type name.
        /// </summary>
        void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
            {
                TCoreGreeksServiceModule.Logger.Fatal($"[{GetType().Name}]" + strMsg);
            }
            else
            {
                TCoreGreeksServiceModule.Logger.Info($"[{GetType().Name}]" + strMsg);
            }
        }
    }
}
