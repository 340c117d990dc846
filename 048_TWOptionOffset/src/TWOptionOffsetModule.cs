/*
 * Routes all of the module's log output through one place. WriteLog tags the message with a module
 * prefix and the hash code of the passed object, then sends it to Func.SystemLogger at ERROR level
 * when bIsException is set and at INFO level otherwise. obj must be non-null, because its hash
 * code is read.
 */
using System;
using I4Framework;
namespace TWOptionOffset
{
    public class TWOptionOffsetModule
    {
        #region 寫LOG
        public static void WriteLog(string strMsg, object obj, bool bIsException = false)
        {
            if (bIsException)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, obj, string.Format("[TWOptionOffsetModule][{0}]{1}", obj.GetHashCode(), strMsg));
            }
            else
            {
                Func.SystemLogger(Define.LogStatus.INFO, obj, string.Format("[TWOptionOffsetModule][{0}]{1}", obj.GetHashCode(), strMsg));
            }
        }
        #endregion
    }
}
