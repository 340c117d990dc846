/*
 * Sends a message to the framework's system logger, prefixed with the module name and the hash
 * code of the given object, at error level when flagged as an exception and information level
 * otherwise.
 */
using I4Framework;

namespace TWAccountSelector
{
    /// <summary>
    /// TW帳號選單模組
    /// </summary>
    class TWAccountSelectorModule
    {        
        /// <summary>
        /// WriteLog
        /// </summary>
        public static void WriteLog(string strMsg, object obj, bool bIsException = false)
        {
            // Both branches call GetHashCode on obj, so a null obj throws NullReferenceException
            // instead of logging.
            if (bIsException)
            {
                Func.SystemLogger(Define.LogStatus.MESSAGE_ERROR, obj, new string[] {
                    string.Format("[TWAccountSelectorModule][{0}]{1}", obj.GetHashCode(), strMsg)
                });
            }
            else
            {
                Func.SystemLogger(Define.LogStatus.MESSAGE_INFORMATION, obj, new string[] {
                    string.Format("[TWAccountSelectorModule][{0}]{1}", obj.GetHashCode(), strMsg)
                });
            }
        }
    }
}
