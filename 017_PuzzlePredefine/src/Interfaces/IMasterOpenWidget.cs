using Puzzle.Predefine.Domains;

namespace Puzzle.Predefine.Interfaces
{
    /// <summary>
    /// 用「Ctrl + Shift + 雙擊產品」後，要呼叫此介面來代入參數
    /// </summary>
    public  interface IMasterOpenWidget
    {
        /// <summary>
        /// 用「Ctrl + Shift + 雙擊產品」後，要呼叫此方法來產生Tab 和 代入參數
        /// </summary>
        /// <param name="openWidgetEventPlatformArgs"></param>
        void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs);
    }
}
