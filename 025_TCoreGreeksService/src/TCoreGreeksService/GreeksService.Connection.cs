using GarviRex;
using I4Framework;

namespace TCoreGreeksService
{
    partial class GreeksService
    {
        /// <summary>
        /// Creates the two quote clients once per process (the fields are static) and wires their
        /// command messages; joins "I4_SystemReady", on which OnFrameworkMessageEx connects them.
        /// </summary>
        private void Connection()
        {
            lock (loadapi)
            {
                if (GS_quoteAdvAPI == null)
                {
                    GS_quoteAdvAPI = GetQuoteAdvAPI();
                    GS_quoteAdvAPI.OnCommandMsg += QuoteAdvAPI_OnCommandMsg;
                }
                if (GS_quoteAPIEx == null)
                {
                    GS_quoteAPIEx = new LormeLinAPIEx();
                    GS_quoteAPIEx.OnCommandMsg += QuoteAPIEx_OnCommandMsg;
                }
            }
            Func.RegisterMessage(this, "I4_SystemReady");
        }

        /// <summary>Leaves the framework messages; the shared clients stay for the other instances.</summary>
        public void Dispose()
        {
            Func.UnRegisterMessage(this, "I4_SystemReady");
        }
    }
}
