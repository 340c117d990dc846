/*
 * Prism module that registers GreeksService as the IGreeksService implementation and, once
 * initialized, provides a static logger for GreeksService's debug output.
 */
using System.Windows;
using Puzzle.Interfaces.Infrastructure;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Utilities;

namespace TCoreGreeksService
{
    public class TCoreGreeksServiceModule : IModule
    {
        public static ICommonLogs Logger { get; private set; }
        #region implement IModule
        public void OnInitialized(IContainerProvider containerProvider)
        {
            Logger = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Register is not a singleton registration, so each resolution creates a new
            // GreeksService and runs its constructor again.
            containerRegistry.Register(typeof(IGreeksService), typeof(GreeksService));
        }
        #endregion
    }
}
