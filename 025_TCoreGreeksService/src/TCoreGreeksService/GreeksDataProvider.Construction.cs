using System;
using System.Collections.Generic;

namespace TCoreGreeksService
{
    internal partial class GreeksDataProvider
    {
        /// <summary>
        /// A scenario over the given clients. Its Greeks type is its own, so the feed's replies to
        /// other providers are told apart (OnQuoteData); the replies come on the quote client's
        /// data events, which the provider listens to until it is disposed.
        /// </summary>
        public GreeksDataProvider(decimal dTargetPrice, string strCurrentDate, string strEndDate, int iCount, decimal dInterval, decimal dChgIV, double dIV,
            LormeLinAdvAPILib.QuoteAdvAPI objQuoteAdvAPI, GarviRex.LormeLinAPIEx objQuoteAPIEx)
        {
            m_dTargetPrice = dTargetPrice;
            m_strCurrentDate = strCurrentDate;
            m_strEndDate = strEndDate;
            m_iCount = iCount;
            m_dInterval = dInterval;
            m_dChgIV = dChgIV;
            m_dIV = dIV;
            m_objQuoteAdvAPI = objQuoteAdvAPI;
            m_objQuoteAPIEx = objQuoteAPIEx;
            m_arrSymbol = new List<string>();
            m_arrSubSymbol = new List<string>();
            m_strGreeksType = "Position" + Guid.NewGuid().ToString("N");
            if (m_objQuoteAPIEx != null)
            {
                m_objQuoteAPIEx.OnQuoteData += OnQuoteData;
                m_objQuoteAPIEx.OnQuoteDataSyn += OnQuoteDataSyn;
            }
        }

        /// <summary>Stops listening and drops the Greeks subscriptions still held.</summary>
        public void Dispose()
        {
            if (m_objQuoteAPIEx != null)
            {
                m_objQuoteAPIEx.OnQuoteData -= OnQuoteData;
                m_objQuoteAPIEx.OnQuoteDataSyn -= OnQuoteDataSyn;
                UnSubAllGreeks();
            }
        }
    }
}
