using Puzzle.Predefine.Domains.Menu;
using System.Windows;

namespace Puzzle.Predefine.Interfaces
{
    /// <summary>
    /// 左邊的LeftMenu存取的物件
    /// 寫configuration 存取用途
    /// 當拉工具列出來時，此物件會被"複製回"左邊選單
    /// </summary>
    public interface ITempWidget
    {
        #region SettingString

        /// <summary>
        /// These methods read and write the stored setting text. SetSettingStringToContent then
        /// pushes that text into RealContent.
        /// </summary>
        string GetSettingString();

        void SetSettingString(string setting);

        /// <summary>將 這個TempWidget物件裡 Setting 格式的資料 設定到 realContent 裡</summary>
        void SetSettingStringToContent();

        #endregion none

        #region Widget

        /// <summary>
        /// RealContent is the live element that the temporary menu object stands in for.
        /// </summary>
        FrameworkElement RealContent { get; set; }

        MenuContext RealMenuContext { get; set; }

        #endregion none

        #region WidgetArgs

        /// <summary>SetNewTabParameterToContent() 會呼叫此方法</summary>
        void SetNewTabParameterToContent();

        /// <summary>
        /// WidgetArgs and TabTitle are kept here until SetNewTabParameterToContent passes them on.
        /// </summary>
        object WidgetArgs { get; set; }

        string TabTitle { get; set; }

        /// <summary>存取Setting 時使用的字串, 存取時為 SettingString = RealContent.GetSettingString();</summary>
        string SettingString { get; set; }

        #endregion none
    }
}
