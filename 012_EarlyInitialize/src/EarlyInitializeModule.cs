/*
 * Creates one EarlyInitializeManager when the module type is first used, which also runs its
 * static setup. That same instance is registered as both IEarlyInitialize and IGobalSetting, so
 * both resolve to one object.
 */
using Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using static I4Framework.Define;
using Prism.Ioc;
using Prism.Modularity;

namespace EarlyInitialize
{
    public class EarlyInitializeModule : IModule
    {
        private static readonly EarlyInitializeManager _earlyInitializeManager = new EarlyInitializeManager();
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance<IEarlyInitialize>(_earlyInitializeManager);
            containerRegistry.RegisterInstance<IGobalSetting>(_earlyInitializeManager);
        }
    }
}
