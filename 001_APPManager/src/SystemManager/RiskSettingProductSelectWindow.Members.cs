using System.Windows;

namespace APPManager.SystemManager
{
    public partial class RiskSettingProductSelectWindow : Window
    {
        /// <summary>Creates the windows' shared quote client, which brings the product classifications (OnSymbolClassificationsUpdate), and connects it.</summary>
        private void InitializeQuoteAPI()
        {
            QuoteAPI = new GarviRex.LormeLinAPIEx();
            QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            QuoteAPI.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
            TCoreAPI.Quote.Connect(QuoteAPI);
        }
    }
}
