using I4Framework;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService
    {
        /// <summary>
        /// Creates the quote client (once per process, as _quoteApi is shared), wires its events to
        /// this service's handlers and joins the framework messages OnFrameworkMessageEx answers.
        /// The client connects later, on "I4_SystemReady".
        /// </summary>
        private void Init()
        {
            if (_quoteApi == null)
            {
                _quoteApi = new GarviRex.LormeLinAPIEx();
                _quoteApi.OnCommandMsg += QuoteAPI_OnCommandMsg;
                _quoteApi.OnGeneralServiceUpdate += QuoteAPI_OnGeneralServiceUpdate;
                _quoteApi.OnQuoteData += QuoteAPI_OnQuoteData;
                _quoteApi.OnQuoteDataSyn += QuoteAPI_OnQuoteDataSyn;
                _quoteApi.OnSetTopic += QuoteAPI_OnSetTopic;
                _quoteApi.OnUserConfigUpdate += _quoteApi_OnUserConfigUpdate;
                _quoteApi.OnSymbolLookupUpdate += QuoteAPI_OnSymbolLookupUpdate;
                _quoteApi.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
            }

            Func.RegisterMessage(this, "I4_SystemReady");
            Func.RegisterMessage(this, "QuoteAPI_OnSymbolClassificationsUpdate");
        }
    }
}
