/*
 * Prism module that, on initialization, resolves shared services from the container and keeps them
 * in static properties for the rest of the assembly. It hands the event platform factory to
 * MdiContainer and registers WidgetsContainerControl with the region named
 * "WidgetsContainerControl". RegisterTypes adds nothing.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Culture;
using System;
using WidgetsContainer.Views;
using WPF.MDI;

namespace WidgetsContainer
{
    public class WidgetsContainerModule : IModule
    {
        /// <summary>
        /// These statics stay null until OnInitialized runs, so code that reads them must run after
        /// module initialization.
        /// </summary>
        internal static IContainerProvider ContainerProvider { get; private set; }
        internal static ILanguageSupport LanguageSupport { get; private set; }
        internal static ICommonLogs CommonLogs { get; private set; }
        internal static IEventPlatformFactory EventPlatformFactory { get; set; }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            ContainerProvider = containerProvider;
            LanguageSupport = ContainerProvider.Resolve<ILanguageSupport>();
            CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance(CommonLogsTypeEnum.FILE);
            EventPlatformFactory = ContainerProvider.Resolve<IEventPlatformFactory>();
            // MdiContainer receives the factory here, before the view is registered with its
            // region.
            MdiContainer.EventPlatformFactory = EventPlatformFactory;
            var _View = ContainerProvider.Resolve<IRegionManager>();
            _View.RegisterViewWithRegion("WidgetsContainerControl", typeof(WidgetsContainerControl));
            CommonLogs.Debug(this, $"[OnInitialized] MenuControlModule");

        }
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
        /// <summary>
        /// A new value is generated once per process when the class is first used, so it differs on
        /// every application run.
        /// </summary>
        public static readonly Guid guid = Guid.NewGuid();
    }
}
