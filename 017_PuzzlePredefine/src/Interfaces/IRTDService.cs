using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using System.Collections.Generic;

namespace Puzzle.Predefine.Interfaces
{
    /// <summary>RTD 功能</summary>
    public interface IRTDService
    {
        #region SetRTDToClipboard

        /// <summary>
        /// These overloads put RTD link text for one or more symbols on the clipboard. When cells
        /// is given, it chooses which fields are included.
        /// </summary>
        void SetRTDToClipboard(string symbol);

        void SetRTDToClipboard(string symbol, List<string> cells);

        void SetRTDToClipboard(string[] symbolArray);

        void SetRTDToClipboard(string[] symbolArray, List<string> cells);

        void SetRTDToClipboard(SymbolInfoBase symbolInfoBase);

        void SetRTDToClipboard(SymbolInfoBase symbolInfoBase, List<string> cells);

        void SetRTDToClipboard(SymbolInfoBase[] symbolInfoBaseArray);

        void SetRTDToClipboard(SymbolInfoBase[] symbolInfoBaseArray, List<string> cells);

        /// <summary>
        /// RTD 重點就是把 化好的字串，放到Clipboard，之後Excel 來Paste 這個symbol ，才會 觸發RTD 開始Link to RTD。
        /// 這樣設計，Excel 可以只儲存Symbol 資訊，就不用知道RTD DLL 長什麼樣。只要知道4Framework 把此Clipboard轉的 RTD字串化
        /// DLL 怎麼解開query string 就好，這樣之後要取代4Fraworkd 可以先CopymysymbolConverter類別 到新的framework，
        /// 就可以在不改excel 的情況下落地，此方式要做向下相同，最好連Clipboard 的 Format 格式都是一樣
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="nType">0:quote, 1:order, 2:report</param>
        void SetRTDToClipboard(string symbol, int nType);

        /// <summary>
        /// nType follows the same codes as the single-symbol overload: 0 quote, 1 order, 2 report.
        /// </summary>
        void SetRTDToClipboard(string[] symbolArray, int nType);

        /// <summary>
        /// CurrencyToClient defaults to the literal "BaseCurrency".
        /// </summary>
        void SetMarginRTDToClipboard(TradingAccount account, string CurrencyToClient = "BaseCurrency");

        #endregion
    }
}
