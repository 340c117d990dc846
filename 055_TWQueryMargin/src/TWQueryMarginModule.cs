/*
 * Holds shared brushes and helpers for the margin module: a guarded string lookup on dynamic
 * settings, and a logger that tags each message with the caller object's hash code and picks a
 * level from the exception flag.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Media;

namespace TWQueryMargin
{
    internal class TWQueryMarginModule
    {
        #region .:資料格式整理:.
        /// <summary>
        /// Loaded once when the class is first used; the as-cast leaves null if the resource is not
        /// a SolidColorBrush.
        /// </summary>
        public static SolidColorBrush Foreground_Par = Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
        public static SolidColorBrush Foreground_Up = Func.GetResource("DockQuote_FG_Up") as SolidColorBrush;
        #endregion

        #region .:Uility:.
        /// <summary>
        /// Returns true only for a non-empty string. An empty value gives false with property left
        /// as read, and any exception from the dynamic lookup or conversion is logged and gives
        /// false with property null.
        /// </summary>
        public static bool DoesPropertyExist(dynamic settings, string name, out string property)
        {
            try
            {
                property = settings[name];
                if (string.IsNullOrEmpty(property))
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                WriteLog($"{e}", typeof(TWQueryMarginModule), true);
            }
            property = null;
            return false;
        }

        public static void WriteLog(string strMsg, object obj, bool bIsException = false)
        {
            // Exceptions log at ERROR and everything else at DEBUG, both with the same prefix.
            if (bIsException)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, obj, $"[TWQueryMarginModule][{obj.GetHashCode()}]{strMsg}");
            }
            else
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, obj, $"[TWQueryMarginModule][{obj.GetHashCode()}]{strMsg}");
            }
        }

        #endregion
    }
}
