/*
 * Registers RTDService with Prism as the one shared IRTDService instance; module initialization
 * does nothing else.
 */
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Interfaces;

namespace RTDService
{
    public class RTDServiceModule: IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {

        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IRTDService,RTDService>();
        }
    }
}
