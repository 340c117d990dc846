using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Infrastructure.Style;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace Shell
{
    /// <summary>
    /// The Prism host: one container, which is also the CommonServiceLocator provider, the host
    /// services the modules resolve, the quote (027) and order (026) services behind their
    /// factories, and every module part of the build, each after the modules it needs.
    /// </summary>
    public static class PrismHost
    {
        /// <summary>Kept so the Greeks service (025) joins I4_SystemReady; nothing else resolves it.</summary>
        public static IGreeksService GreeksService { get; private set; }

        /// <summary>The container with the host services, set as the service locator's provider (the
        /// window's region and style services join in Run).</summary>
        public static Container CreateContainer()
        {
            var container = new Container();
            ServiceLocator.SetLocatorProvider(() => container);
            container.RegisterSingleton<ILanguageSupport, LanguageSupport>();
            container.RegisterSingleton<ICommonLogsFactory, CommonLogsFactory>();
            container.RegisterSingleton<IEventPlatformFactory, EventPlatformFactory>();
            container.RegisterSingleton<IDedicatedEventServiceFactory, DedicatedEventServiceFactory>();
            return container;
        }

        /// <summary>
        /// The modules. 012's settings come first; the menu registry (011) before the widgets
        /// that add menu items; the market lists (009) with the pickers (022) that host them.
        /// </summary>
        public static ModuleCatalog CreateCatalog()
        {
            var catalog = new ModuleCatalog();
            catalog.AddModule<EarlyInitialize.EarlyInitializeModule>();
            catalog.AddModule<MenuCenter.MenuCenterModule>(nameof(EarlyInitialize.EarlyInitializeModule));
            catalog.AddModule<RTDService.RTDServiceModule>(nameof(EarlyInitialize.EarlyInitializeModule));
            catalog.AddModule<TCoreGreeksService.TCoreGreeksServiceModule>(nameof(EarlyInitialize.EarlyInitializeModule));
            catalog.AddModule<ExchangeSearch.ExchangeSearchModule>();
            catalog.AddModule<SymbolPicker.SymbolPickerModule>(nameof(MenuCenter.MenuCenterModule), nameof(ExchangeSearch.ExchangeSearchModule));
            catalog.AddModule<SymbolPicker2.SymbolPicker2Module>(nameof(MenuCenter.MenuCenterModule), nameof(SymbolPicker.SymbolPickerModule));
            catalog.AddModule<CombatFlash.CombatFlashModule>(nameof(MenuCenter.MenuCenterModule));
            catalog.AddModule<WidgetsContainer.WidgetsContainerModule>(nameof(MenuCenter.MenuCenterModule));
            return catalog;
        }

        /// <summary>Boots the host; the WidgetsContainerControl region then shows the container.</summary>
        public static void Run()
        {
            Container container = CreateContainer();
            ModuleCatalog catalog = CreateCatalog();
            var modules = new ModuleManager(catalog, container);
            container.RegisterInstance<IModuleCatalog>(catalog);
            container.RegisterInstance<IModuleManager>(modules);
            container.RegisterSingleton<IRegionManager, RegionManager>();
            container.RegisterSingleton<IStyleManager, StyleManager>();

            // The services read 012's IGobalSetting; the order service reads the quote service's
            // ISymbolInfoService.
            modules.LoadModule(nameof(EarlyInitialize.EarlyInitializeModule));
            var quote = new TCoreQuoteService.TCoreQuoteService();
            quote.Initialize();
            container.RegisterInstance<ISymbolInfoService>(quote);
            container.RegisterInstance<IQuoteServiceFactory>(new QuoteServiceFactory(quote));
            var order = new TCoreOrderService.TCoreOrderService();
            order.Initialize();
            container.RegisterInstance<IOrderServiceFactory>(new OrderServiceFactory(order));
            container.RegisterInstance<IAccountService>(order);
            container.RegisterInstance<IProcessMessageService>(order);

            modules.Run();
            GreeksService = container.Resolve<IGreeksService>();
        }
    }
}
