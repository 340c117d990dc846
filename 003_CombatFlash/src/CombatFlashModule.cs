/*
 * Connects the CombatFlash view to a Prism host application. During initialization it stores
 * several host services in static properties, registers the view with a named region and fills in
 * a main-menu entry that opens the view as a window. Each static property is assigned only while
 * it is null, so the first initialization's provider and services are the ones kept. RegisterTypes
 * adds nothing to the container.
 */
using CombatFlash.Views;
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Interfaces.Menu;

namespace CombatFlash
{
    public class CombatFlashModule : IModule
    {
        /// <summary>
        /// Static, so the stored provider and services are shared process-wide rather than tied to
        /// one module instance.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }

        public static IOrderService OrderService { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IAccountService AccountService { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }
            // The services below resolve from the stored provider, not the parameter, so
            // ContainerProvider must be assigned first.
            if (OrderService == null)
            {
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }
            if (QuoteService == null)
            {
                // This one comes from ServiceLocator.Current, which must already be set up when
                // initialization runs.
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }
            if (AccountService == null)
            {
                AccountService = ContainerProvider.Resolve<IAccountService>();
            }
            if (CommonLogs == null)
            {
                CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }
            if (SymbolInfoService == null)
            {
                SymbolInfoService = ContainerProvider.Resolve<ISymbolInfoService>();
            }
            if (EventPlatformFactory == null)
            {
                EventPlatformFactory = ContainerProvider.Resolve<IEventPlatformFactory>();
            }


            // The region and menu steps use the parameter and have no null guard, so they run
            // again on every call.
            var regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion("CombatFlashView", typeof(CombatFlashView));

            var menuFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // The entry is keyed by group and item index; WindowTitle and ControlName reuse the
            // region name registered above.
            menuFactory.FetchMenuManager(menuFactory.GetMainMenuName()).UpdateMenuItem(MenuGroup.TPFunction, (int)MenuGroupItems.CombatFlashView, new MenuContext()
            {
                WindowTitle = "CombatFlashView",
                Group = MenuGroup.TPFunction,  //menuGroup
                WidgetType = MenuGroupItems.CombatFlashView,
                MenuGroupItemIndex = (int)MenuGroupItems.CombatFlashView, 
                ControlName = "CombatFlashView",
                Width = 350,
                Height = 670,
                MinHeight = 320,
                MinWidth = 180,
                RegionType = typeof(CombatFlashView),
                EnableMaximize = false,
                Topmost = true
            });

        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
