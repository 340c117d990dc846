using System;

namespace Puzzle.Predefine.Enum.Services.Order
{
    /// <summary>
    /// Undefined is -1, so default(OrderState), which is 0, is Pending, not Undefined. Initialise
    /// fields to Undefined explicitly when no state is known.
    /// </summary>
    public enum OrderState
    {
        /// <summary>
        /// 未定義狀態
        /// </summary>
        Undefined = -1,
        /// <summary>
        /// 等待送單
        /// </summary>
        Pending = 0,
        /// <summary>
        /// 等待回報
        /// </summary>
        NotReply,
        /// <summary>
        /// 可執行
        /// </summary>
        Ready,
        /// <summary>
        /// 完全成交
        /// </summary>
        Filled,
        /// <summary>
        /// 部分成交
        /// </summary>
        PartialFilled,
        /// <summary>
        /// 完全刪除
        /// </summary>
        Canceled,
        /// <summary>
        /// 刪除中
        /// </summary>
        Canceling,
        /// <summary>
        /// 改量中
        /// </summary>
        ReplacingQuantity,
        /// <summary>
        /// 改價中
        /// </summary>
        ReplacingPrice,
        /// <summary>
        /// 失敗
        /// </summary>
        Failure,
        /// <summary>
        /// 錯誤(可能是系統本身)
        /// </summary>
        Error,
        /// <summary>
        /// 排隊中--刪除隊列
        /// </summary>
        QuedCanceling,
        /// <summary>
        /// 已確認送單成功
        /// </summary>
        NewOrderAcked,
        /// <summary>
        /// 已確認改單成功
        /// </summary>
        ReplacingAcked,
        /// <summary>
        /// 已確認取消成功
        /// </summary>
        CancelAcked,
        /// <summary>
        /// 等待出場
        /// </summary>
        Waiting,
        /// <summary>
        /// 等待狀態且可取消
        /// </summary>
        WaitingCanDel,
        /// <summary>
        /// 等待出場的隱藏部份
        /// </summary>
        Block,

        // States of the trading core that have no match above.
        PendingAmend,
        ConSending,
        UnTouched,
        Suspended,

        // Names the order service (026) and 003 use for the states above.
        None = Undefined,
        PendingNew = NotReply,
        New = Ready,
        Sent = Ready,
        Queued = Pending,
        Completed = Filled,
        Cancelled = Canceled,
        PendingCancel = Canceling,
        Rejected = Failure
    }
}
