/*
 * Prism module that, on initialization, resolves the symbol info service and a quote service into
 * static properties for any code to read. It then places SymbolPickerView in the region named
 * after the SymbolPicker menu item and updates that item in the main menu's Function group.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using SymbolPicker2.Views;
using CommonServiceLocator;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;

namespace SymbolPicker2
{
    public class SymbolPicker2Module : IModule
    {
        /// <summary>
        /// Stays null until OnInitialized runs, then is reassigned on each call.
        /// </summary>
        public static ISymbolInfoService SymbolInfoService
        {
            get;
            private set;
        }
        public static IQuoteService QuoteService
        {
            get;
            private set;
        }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();

            // The quote service is fetched from the factory only once and kept across later
            // initializations.
            if (QuoteService == null)
            {
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }

            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            // The region name is the enum member's name text, so renaming that member moves the
            // view to another region.
            regionManager.RegisterViewWithRegion(MenuGroupItems.SymbolPicker.ToString(), typeof(SymbolPickerView));

            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();

            menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName()).UpdateMenuItem(MenuGroup.Function, (int)MenuGroupItems.SymbolPicker, new MenuContext
            {
                WindowTitle = "SymbolPickerView",
                Group = MenuGroup.Function,
                WidgetType = MenuGroupItems.SymbolPicker,
                MenuGroupItemIndex = (int)MenuGroupItems.SymbolPicker,
                ControlName = "SymbolPickerView",
                Width = double.NaN,
                Height = 400,
                SingleInstance = true,
                RegionType = typeof(SymbolPickerView),
                EnableMaximize = false
            });
        }

        /// <summary>
        /// Empty, so every service resolved in OnInitialized must be registered elsewhere
        /// beforehand.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {

        }
    }
}
