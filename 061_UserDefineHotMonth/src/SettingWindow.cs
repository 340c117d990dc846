using System.Collections.Generic;

namespace UserDefineHotMonth
{
    /// <summary>
    /// The settings window of this part is not in the repository; only the shared state that
    /// ProductSelectWindow reads from it is kept here.
    /// </summary>
    public class SettingWindow
    {
        public static GarviRex.LormeLinAPIEx QuoteAPI;
        public static Dictionary<string, string> dict_product_name = new Dictionary<string, string>();
        public static bool symbolClassisifationsReady;
    }
}
