/*
 * Resolves a symbol-info service and a quote service into static properties, then registers picker
 * views with named regions and adds main-menu entries for most of them. Each menu-backed view uses
 * the string of a MenuGroupItems member as its region name and that member's integer as its menu
 * index, so region and menu slot stay tied to one enum value. Two views get literal region names
 * and no menu entry. Everything happens in OnInitialized; RegisterTypes adds nothing.
 */
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolPicker.Views;
using System.Collections.Generic;
using System.Linq;

namespace SymbolPicker
{
    /// <summary>
    /// Prism calls RegisterTypes before OnInitialized, so the empty registration step runs first.
    /// </summary>
    public class SymbolPickerModule : IModule
    {
        /// <summary>
        /// The private setters mean only this class assigns these properties, and they stay null
        /// until OnInitialized has run.
        /// </summary>
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        public static IQuoteService QuoteService { get; private set; }

        /// <summary>
        /// These static lists start empty and are shared by every instance. This file only declares
        /// them.
        /// </summary>
        public static List<string> ListExchandedExchangeCode_OPT = new List<string>();
        public static List<string> ListExchandedExchangeCode_FUT = new List<string>();
        public static List<string> ListExchandedExchangeCode_STK = new List<string>();

        public void OnInitialized(IContainerProvider containerProvider)
        {
            SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();
            // The quote service is fetched only while the property is null, so a repeated
            // initialization keeps the first instance, while SymbolInfoService is re-resolved each
            // time. It comes from the global ServiceLocator rather than containerProvider, so that
            // locator must already be set.
            if (QuoteService == null)
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();


            var regionManager = containerProvider.Resolve<IRegionManager>();
            // RegisterViewWithRegion ties the view type to the region name, and the view is
            // created when a region with that name is shown.
            regionManager.RegisterViewWithRegion(MenuGroupItems.StocksClassTypeInfoPickerView.ToString(), typeof(StocksClassTypeInfoPickerView));
            var menuManager = containerProvider.Resolve<IMenuManagerFactory>();
            // The main menu manager is fetched once and reused for all four menu entries below.
            var parentMenu = menuManager.FetchMenuManager(menuManager.GetMainMenuName());
            // Each picker entry follows the same pattern: group All, index equal to the enum
            // value, a 400 by 600 window, and a single instance.
            parentMenu.UpdateMenuItem(MenuGroup.All, (int)MenuGroupItems.StocksClassTypeInfoPickerView, new MenuContext
            {
                WindowTitle = "StocksClassTypeInfoPickerView",
                Group = MenuGroup.All,
                WidgetType = MenuGroupItems.StocksClassTypeInfoPickerView,
                MenuGroupItemIndex = (int)MenuGroupItems.StocksClassTypeInfoPickerView,
                ControlName = "StocksClassTypeInfoPickerView",
                Width = 400d,
                Height = 600d,
                SingleInstance = true,
                RegionType = typeof(StocksClassTypeInfoPickerView),
            });

            regionManager.RegisterViewWithRegion(MenuGroupItems.FuturesClassTypeInfoPickerView.ToString(), typeof(FuturesClassTypeInfoPickerView));
            parentMenu.UpdateMenuItem(MenuGroup.All, (int)MenuGroupItems.FuturesClassTypeInfoPickerView, new MenuContext
            {
                WindowTitle = "FuturesClassTypeInfoPickerView",
                Group = MenuGroup.All,
                WidgetType = MenuGroupItems.FuturesClassTypeInfoPickerView,
                MenuGroupItemIndex = (int)MenuGroupItems.FuturesClassTypeInfoPickerView,
                ControlName = "FuturesClassTypeInfoPickerView",
                Width = 400d,
                Height = 600d,
                SingleInstance = true,
                RegionType = typeof(FuturesClassTypeInfoPickerView),
            });

            regionManager.RegisterViewWithRegion(MenuGroupItems.OptionsClassTypeInfoPickerView.ToString(), typeof(OptionsClassTypeInfoPickerView));
            parentMenu.UpdateMenuItem(MenuGroup.All, (int)MenuGroupItems.OptionsClassTypeInfoPickerView, new MenuContext
            {
                WindowTitle = "OptionsClassTypeInfoPickerView",
                Group = MenuGroup.All,
                WidgetType = MenuGroupItems.OptionsClassTypeInfoPickerView,
                MenuGroupItemIndex = (int)MenuGroupItems.OptionsClassTypeInfoPickerView,
                ControlName = "OptionsClassTypeInfoPickerView",
                Width = 400d,
                Height = 600d,
                SingleInstance = true,
                RegionType = typeof(OptionsClassTypeInfoPickerView),
            });

            regionManager.RegisterViewWithRegion(MenuGroupItems.FutOptClassTypeInfoPickerView.ToString(), typeof(FutOptClassTypeInfoPickerView));
            parentMenu.UpdateMenuItem(MenuGroup.All, (int)MenuGroupItems.FutOptClassTypeInfoPickerView, new MenuContext
            {
                WindowTitle = "FutOptClassTypeInfoPickerView",
                Group = MenuGroup.All,
                WidgetType = MenuGroupItems.FutOptClassTypeInfoPickerView,
                MenuGroupItemIndex = (int)MenuGroupItems.FutOptClassTypeInfoPickerView,
                ControlName = "FutOptClassTypeInfoPickerView",
                Width = 400d,
                Height = 600d,
                SingleInstance = true,
                RegionType = typeof(FutOptClassTypeInfoPickerView),
            });

            // These two views get region names but no menu item, so this method does not add them
            // to the main menu.
            regionManager.RegisterViewWithRegion("OptionsSymbolInfoPickerView", typeof(OptionsSymbolInfoPickerView));

            regionManager.RegisterViewWithRegion("StockAndFuturesSymbolInfoPickerView", typeof(StockAndFuturesSymbolInfoPickerView));

            regionManager.RegisterViewWithRegion(MenuGroupItems.SymbolInfoPickerView.ToString(), typeof(SymbolInfoPickerView));
            // This entry differs from the pickers above: Width is NaN instead of 400, Height is
            // 400, and maximizing is turned off.
            parentMenu.UpdateMenuItem(MenuGroup.All, (int)MenuGroupItems.SymbolInfoPickerView, new MenuContext
            {
                WindowTitle = "SymbolInfoPickerView",
                Group = MenuGroup.All,
                WidgetType = MenuGroupItems.SymbolInfoPickerView,
                MenuGroupItemIndex = (int)MenuGroupItems.SymbolInfoPickerView,
                ControlName = "SymbolInfoPickerView",
                Width = double.NaN,
                Height = 400d,
                SingleInstance = true,
                RegionType = typeof(SymbolInfoPickerView),
                EnableMaximize = false,
            });
        }

        /// <summary>
        /// Nothing is registered here, so the types resolved in OnInitialized must already be
        /// registered in the container.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {

        }
    }
}
