/*
 * Writes log lines through the ICommonLogs that the service locator's ICommonLogsFactory returns,
 * each tagged with the name given at construction and the calling member's name; lines flagged as
 * exceptions go to Error, all others to Debug.
 */
using CommonServiceLocator;
using Puzzle.Interfaces.Infrastructure;
using System.Runtime.CompilerServices;

namespace M2UIControl.Utilities
{
    /// <summary>
    /// Writes a class's log lines to the program's log (ICommonLogsFactory), prefixed with the
    /// class and calling method.
    /// </summary>
    internal class LogManager
    {
        private readonly string m_strName;

        public LogManager(string strName)
        {
            m_strName = strName;
        }

        public void WriteLog(string strMessage, bool bIsException = false, [CallerMemberName] string strCaller = "")
        {
            // Until a locator provider has been set, the line is dropped without any error.
            if (!ServiceLocator.IsLocationProviderSet)
            {
                return;
            }
            ICommonLogs objLog = ServiceLocator.Current.GetInstance<ICommonLogsFactory>().GetInstance();
            // For example, name "Grid", caller "Load" and message "done" produce "[Grid] Load()
            // done".
            string strLine = $"[{m_strName}] {strCaller}() {strMessage}";
            if (bIsException)
            {
                objLog.Error(strLine);
            }
            else
            {
                objLog.Debug(strLine);
            }
        }
    }
}
