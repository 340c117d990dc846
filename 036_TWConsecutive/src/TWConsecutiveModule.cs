using I4Framework;
using Newtonsoft.Json.Linq;
using static I4Framework.Define;

namespace TWConsecutive
{
    /// <summary>The part's shared helpers: its log and the property test of a JSON parameter.</summary>
    public static class TWConsecutiveModule
    {
        public static void WriteLog(string strMsg, object owner, bool bIsException)
        {
            Func.SystemLogger(bIsException ? LogStatus.ERROR : LogStatus.INFO, owner, strMsg);
        }

        /// <summary>True when the JSON object has the named property; its text is given out (null when absent).</summary>
        public static bool DoesPropertyExist(object obj, string name, out string value)
        {
            value = null;
            if (obj is JObject json && json.TryGetValue(name, out JToken token))
            {
                value = token.ToString();
                return true;
            }
            return false;
        }
    }
}
