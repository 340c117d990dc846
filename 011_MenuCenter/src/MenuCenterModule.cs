/*
 * Registers the menu manager factory with the Prism container and, once the module is initialized,
 * keeps the container provider in a static property that code inside this assembly can read.
 */
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Interfaces.Menu;
using System.Diagnostics;

namespace MenuCenter
{
    public class MenuCenterModule : IModule
    {
        /// <summary>
        /// Stays null until OnInitialized runs, so any code in this assembly that reads it earlier
        /// gets null.
        /// </summary>
        internal static IContainerProvider ContainerProvider { get; private set; }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            Trace.WriteLine("[OnInitialized] MenuControlModule");
            ContainerProvider = containerProvider;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Prism's Register is a transient registration, so each resolve of IMenuManagerFactory
            // builds a new MenuManagerFactory.
            containerRegistry.Register<IMenuManagerFactory, MenuManagerFactory>(); 
        }
    }
}
