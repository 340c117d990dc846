using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Enum.Diagnostic;
using System;

namespace Puzzle.Predefine.Interfaces.Diagnostic
{
    /// <summary>
    /// Collects diagnostic statements, runs checks on a timer, and pushes updates to subscribers.
    /// </summary>
    public interface IDiagnosticManager
    {
        /// <summary>
        /// 直接新增新的診斷訊息作為通知用。
        /// </summary>
        /// <param name="statement"></param>
        void SendDiagnosticStatement(DiagnosticStatementBase statement);

        /// <summary>
        /// 取得場景項目群組。
        /// </summary>
        /// <returns></returns>
        DiagnosticStatmentGroup[] GetGroups();

        /// <summary>
        /// 取得特定時候有效的診斷結果。
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        DiagnosticStatementBase[] GetStatements(DiagnosticStatmentGroup group);

        /// <summary>
        /// 開始進行場景診斷作業。會定期執行。
        /// </summary>
        /// <param name="initDelay"></param>
        /// <param name="interval"></param>
        void StartDiagnosticTask(double initDelay, double interval);

        /// <summary>
        /// 結束場景診斷作業。
        /// </summary>
        void StopDiagnosticTask();

        /// <summary>
        /// 訂閱診斷訊息的更新。
        /// </summary>
        /// <param name="onUpdate"></param>
        void Sub(Action<DiagnosticStatementBase> onUpdate);

        /// <summary>
        /// Pass the same delegate instance that was given to Sub, or the handler will not be
        /// removed.
        /// </summary>
        void Unsub(Action<DiagnosticStatementBase> onUpdate);
    }
}
