// Stand-in for Prism's module system (Prism.Modularity): a catalog of IModule types and a manager
// that creates each module through the container, runs RegisterTypes and OnInitialized in order
// (dependencies first), and reports each load through LoadModuleCompleted.
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    public enum ModuleState
    {
        /// <summary>
        /// Prism's ModuleState also has LoadingTypes and ReadyForInitialization; this stub goes
        /// straight from NotStarted to Initializing.
        /// </summary>
        NotStarted,
        Initializing,
        Initialized,
    }

    /// <summary>
    /// Prism's IModuleInfo also carries an InitializationMode; this stub has none, so no module
    /// waits for an on-demand load.
    /// </summary>
    public interface IModuleInfo
    {
        Collection<string> DependsOn { get; }
        string ModuleName { get; }
        string ModuleType { get; }
        string Ref { get; }
        ModuleState State { get; set; }
    }

    public class ModuleInfo : IModuleInfo
    {
        public ModuleInfo(Type moduleType, params string[] dependsOn)
        {
            ModuleName = moduleType.Name;
            ModuleType = moduleType.AssemblyQualifiedName;
            Ref = moduleType.Assembly.Location;
            DependsOn = new Collection<string>(dependsOn.ToList());
        }

        public Collection<string> DependsOn { get; }
        public string ModuleName { get; set; }
        public string ModuleType { get; set; }
        public string Ref { get; set; }
        public ModuleState State { get; set; }
    }

    /// <summary>
    /// Prism's IModuleCatalog also has Initialize and dependency queries such as
    /// GetDependentModules; this stub only holds a list.
    /// </summary>
    public interface IModuleCatalog
    {
        IEnumerable<IModuleInfo> Modules { get; }

        IModuleCatalog AddModule(IModuleInfo moduleInfo);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        readonly List<IModuleInfo> _modules = new List<IModuleInfo>();

        public IEnumerable<IModuleInfo> Modules => _modules;

        public IModuleCatalog AddModule(IModuleInfo moduleInfo)
        {
            _modules.Add(moduleInfo);
            return this;
        }

        /// <summary>Adds module type T, to be loaded after the modules named in dependsOn.</summary>
        public IModuleCatalog AddModule<T>(params string[] dependsOn) where T : IModule
            => AddModule(new ModuleInfo(typeof(T), dependsOn));
    }

    public class LoadModuleCompletedEventArgs : EventArgs
    {
        public LoadModuleCompletedEventArgs(IModuleInfo moduleInfo, Exception error)
        {
            ModuleInfo = moduleInfo;
            Error = error;
        }

        public IModuleInfo ModuleInfo { get; }
        public Exception Error { get; }

        /// <summary>Set by a handler that has dealt with Error; otherwise the manager throws it.</summary>
        public bool IsErrorHandled { get; set; }
    }

    public class ModuleDownloadProgressChangedEventArgs : EventArgs
    {
    }

    public interface IModuleManager
    {
        void Run();

        event EventHandler<LoadModuleCompletedEventArgs> LoadModuleCompleted;

        /// <summary>Modules here are never downloaded, so this is never raised.</summary>
        event EventHandler<ModuleDownloadProgressChangedEventArgs> ModuleDownloadProgressChanged;
    }

    public class ModuleManager : IModuleManager
    {
        readonly IModuleCatalog _catalog;
        readonly IContainerExtension _container;

        public ModuleManager(IModuleCatalog catalog, IContainerExtension container)
        {
            _catalog = catalog;
            _container = container;
        }

        public event EventHandler<LoadModuleCompletedEventArgs> LoadModuleCompleted;
        public event EventHandler<ModuleDownloadProgressChangedEventArgs> ModuleDownloadProgressChanged;

        /// <summary>Loads every catalogued module that is not loaded yet, in catalog order.</summary>
        public void Run()
        {
            foreach (IModuleInfo info in _catalog.Modules.ToList())
                Load(info);
        }

        public void LoadModule(string moduleName)
        {
            IModuleInfo info = _catalog.Modules.FirstOrDefault(m => m.ModuleName == moduleName)
                ?? throw new ArgumentException($"Module {moduleName} is not in the catalog", nameof(moduleName));
            Load(info);
        }

        void Load(IModuleInfo info)
        {
            if (info.State != ModuleState.NotStarted) return;
            info.State = ModuleState.Initializing;
            Exception error = null;
            try
            {
                foreach (string dependency in info.DependsOn)
                    LoadModule(dependency);
                Type type = Type.GetType(info.ModuleType, true);
                var module = (IModule)_container.Resolve(type);
                module.RegisterTypes(_container);
                module.OnInitialized(_container);
                info.State = ModuleState.Initialized;
            }
            catch (Exception ex)
            {
                error = ex;
            }

            var args = new LoadModuleCompletedEventArgs(info, error);
            LoadModuleCompleted?.Invoke(this, args);
            if (error != null && !args.IsErrorHandled)
                throw new InvalidOperationException($"Module {info.ModuleName} failed to load", error);
        }
    }
}
