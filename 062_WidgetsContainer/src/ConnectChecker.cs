using GarviRex;

namespace TCoreService
{
    /// <summary>
    /// The container's own connection to the trading core's quote client, for the topic bus:
    /// App_* settings and notices, and the messages between the main window and its child
    /// windows (WidgetsContainerControl.ProcessMessageTopic). Made and connected on first use.
    /// </summary>
    public static class ConnectChecker
    {
        private static readonly object sync = new object();
        private static LormeLinAPIEx quoteAPI;

        public static LormeLinAPIEx QuoteAPI
        {
            get
            {
                lock (sync)
                {
                    if (quoteAPI == null)
                    {
                        quoteAPI = new LormeLinAPIEx();
                        TCoreAPI.Quote.Connect(quoteAPI);
                    }
                    return quoteAPI;
                }
            }
        }
    }
}
