/*
 * IMenuManager holds MenuContext entries, finds them by Type or by MenuGroupItems, and updates one
 * at a group position. It builds a menu object from a click handler and an ILanguageSupport, and
 * raises OnMenuItemUpdated with a MenuContext. IMenuManagerFactory returns a manager with or
 * without a name, and reports the main menu name.
 */
using Puzzle.Predefine.Domains.Menu;
using System;
using System.Collections.Generic;
using System.Windows;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Enum.Menu;

namespace Puzzle.Predefine.Interfaces.Menu
{
    /// <summary>
    /// 目的:提供外界方便取用「Widget相關連資訊 與 實體物件」
    /// 註冊: 每個MenuContext都應該實作一個「繼承MenuContext的類別」並「new 之後放進 八層貨櫃屋的 MenuManager 物件裡」
    /// </summary>
    public interface IMenuManager
    {
        string GetMenuName();

        /// <summary>
        /// 更新選單
        /// 找出指定Menu的MenuItemTag
        /// 判斷該MenuItemTag的Meun是不是存在
        /// 不存在則在指定的地方新增
        /// 存在則更新他的資訊
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        bool UpdateMenuItem(MenuGroup group, int menuGroupItemIndex, MenuContext context);

        IEnumerable<MenuContext> GetAllMenuContext();

        bool Contains(Type type);

        MenuContext GetMenuContext(Type type);

        /// <summary>
        /// CombatFlashView and ItemOrder_CombatFlashView are one value, 2012, so passing either
        /// name makes the same call.
        /// </summary>
        MenuContext GetMenuContext(MenuGroupItems widgetType);

        /// <summary>選單清空</summary>
        void Clear();

        object MakeMenu(RoutedEventHandler OnClick, ILanguageSupport languageSupport);

        ModuleLoadedStatus[] GetLoadedModules();

        event Action<MenuContext> OnMenuItemUpdated;
    }

    public interface IMenuManagerFactory
    {
        // 取得出選單Manager
        IMenuManager FetchMenuManager();

        IMenuManager FetchMenuManager(string menuName);

        string GetMainMenuName();
    }
}
