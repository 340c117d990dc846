/*
 * Lets a widget drive the window that hosts it: close the window, the current tab or a given tab,
 * and add tabs or MDI children. It can also pass EventPlatformArgs to the active content or the
 * title content, show dialogs, masks and product selectors, handle account filters and locks, and
 * change the size. Members take and return WPF types such as FrameworkElement, Button, MenuItem
 * and Size.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Puzzle.Predefine.Interfaces
{
    public delegate void  OnTabClosedCallback(object parameter, object obj);
    /// <summary>
    /// IMdiWindow 是為了在Widget 使用RadMdiWindow 功能，方便外面Library 透過IMdiWindow 來做事
    /// 其中KRadMdiWindowAdapter 會實作IMdiWindow interface
    /// 在Puzzle.Predefine.Interfaces 的 Widget 需要存取IMdiWindow 就會用到
    /// </summary>
    public interface IMdiWindow
    {
        #region TabControl

        /// <summary> 關閉目前的 MdiWindow </summary>
        void CloseMdiWindow();

        /// <summary> 關閉 Mdi 視窗內， 目前活動的Tab項目 </summary>
        void CloseCurrentTab();

        /// <summary>關閉Tab</summary>
        void CloseTab(object obj);

        void CloseMask(bool isCancel);

        #endregion

        /// <summary>
        ///  Mdi 視窗要依內容區物件大小調整大小 
        /// </summary>
        void SizeToContent();

        /// <summary>
        /// tabTitle defaults to an empty string and isSelect defaults to true.
        /// </summary>
        void AddTab(object parameter, string tabTitle = "",bool isSelect = true);

        void AddMdiChild(object parameter, string tabTitle = "");

        object GetCurrentTabContent();

        /// <summary>
        /// 主方法是將msg內容傳遞給 Mdi 視窗內， 目前活動的項目
        /// </summary>
        /// <param name="eventPlatformArgs"></param>
        void SendMessage(EventPlatformArgs eventPlatformArgs);

        /// <summary>
        /// 主方法是將msg內容傳遞給 Mdi 視窗內， TitleContent
        /// </summary>
        /// <param name="eventPlatformArgs"></param>
        void SendMessageToTitleContent(EventPlatformArgs eventPlatformArgs);

        /// <summary>
        /// Returns a Guid, the same type IChannelObject uses for channel ids.
        /// </summary>
        Guid GetCurrentContentChannel();

        /// <summary>
        /// Window.show DialogView
        /// </summary>
        /// <param name="view"></param>
        void ShowDialog(IDialogView view);

        void SetSettingItem(List<MenuItem> listMenuItem);

        void SetSettingItem2(List<object> listItem);
        void ShowSearchMask();
        void HideSearchMask();

        /// <summary>
        /// This overload and the next differ only by enableSelectAll. A call that supplies every
        /// argument through list_symbol and omits enableSelectAll binds to the next one, because C#
        /// prefers the candidate that needs no default value.
        /// </summary>
        void ShowProductSelector(string SymbolType = "", string ExchangeInfoCode = "",
            string ClassTypeInfoCode = "", int type = 0, List<string> list_symbol = null, bool enableSelectAll = false);   // 期貨:0,期權:1,股票:2

        void ShowProductSelector(string SymbolType = "", string ExchangeInfoCode = "",
            string ClassTypeInfoCode = "", int type = 0, List<string> list_symbol = null);   // 期貨:0,期權:1,股票:2

        /// <summary>
        /// The same overload pair as above, but with a list of symbol types instead of one string.
        /// </summary>
        void ShowProductSelector(List<string> SymbolTypeList = null, string ExchangeInfoCode = "",
            string ClassTypeInfoCode = "", int type = 0, List<string> list_symbol = null, bool enableSelectAll = false);   // 期貨:0,期權:1,股票:2

        void ShowProductSelector(List<string> SymbolTypeList = null, string ExchangeInfoCode = "",
            string ClassTypeInfoCode = "", int type = 0, List<string> list_symbol = null);   // 期貨:0,期權:1,股票:2

        void SetFilterAccount(List<string> list_account);

        /// <summary>
        /// Returns bool?, so a caller must handle null as well as true and false. The getters here
        /// take an int hashCode, while SetLockAccountStatus and SetLockAccount take none.
        /// </summary>
        bool? GetLockAccountStatus(int hashCode);

        void SetLockAccountStatus(bool status);

        string GetLockAccount(int hashCode);
        void SetLockAccount(string accMask);

        /// <summary>
        /// Sets an account mask and its lock flag in one call.
        /// </summary>
        void SetSelectedAccount(string accMask, bool lockAccount);

        List<string> GetFilterAccount();

        void SetProductForDefaultAccount(ClassTypeInfo classTypeInfo,FrameworkElement from);

        TradingAccount GetDefaultAccount();
        void SetWidth(double width);

        void SetHeight(double height);

        void AddSize(double widthValue, double heightValue);
        void SetNoAccount(bool hasAccount);

        string GetTitle();

        void ChangeSize(double width, double height);
        Size GetSize();

        /// <summary>
        /// A settable WPF Button; the two events that follow carry no arguments.
        /// </summary>
        Button CloseButton { get; set; }
        event Action RemovedFromContainer;
        event Action AddedToContainer;
        List<Type> ParentRegionTypeList { get; set; }
    }
    

}
