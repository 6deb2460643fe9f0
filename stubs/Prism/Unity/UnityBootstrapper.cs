// Stand-in for Prism 6 (not served here): UnityBootstrapper, which builds the container, the shell and the modules.
using System;
using System.Reflection;
using System.Windows;
using Prism.Events;
using Prism.Logging;
using Prism.Modularity;
using Prism.Regions;
using Unity;

namespace Prism.Unity
{
    /// <summary>
    /// Starts a Prism application on a Unity container. <see cref="Run"/> creates the logger and the
    /// module catalog, then the container with the Prism services (ILoggerFacade, IModuleCatalog,
    /// IEventAggregator, IRegionManager and IRegionViewRegistry, IUnityContainer), then the shell,
    /// then initializes the modules in catalog order.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        /// <summary>
        /// The logger made by <see cref="CreateLogger"/>.
        /// </summary>
        protected ILoggerFacade Logger { get; private set; }

        /// <summary>
        /// The application's container.
        /// </summary>
        public IUnityContainer Container { get; private set; }

        /// <summary>
        /// The modules to initialize.
        /// </summary>
        public IModuleCatalog ModuleCatalog { get; private set; }

        /// <summary>
        /// The shell made by <see cref="CreateShell"/>.
        /// </summary>
        public DependencyObject Shell { get; private set; }

        /// <summary>
        /// Runs the startup sequence.
        /// </summary>
        public void Run()
        {
            Logger = CreateLogger() ?? throw new InvalidOperationException("CreateLogger returned null.");
            ModuleCatalog = CreateModuleCatalog() ?? throw new InvalidOperationException("CreateModuleCatalog returned null.");
            ConfigureModuleCatalog();

            Container = new UnityContainer();
            Container.RegisterInstance<IUnityContainer>(Container);
            Container.RegisterInstance<ILoggerFacade>(Logger);
            Container.RegisterInstance<IModuleCatalog>(ModuleCatalog);
            Container.RegisterInstance<IEventAggregator>(new EventAggregator());
            var regionManager = new RegionManager(Container);
            Container.RegisterInstance<IRegionManager>(regionManager);
            Container.RegisterInstance<IRegionViewRegistry>(regionManager);
            RegionManager.Default = regionManager;
            ConfigureContainer();

            Shell = CreateShell();
            if (Shell != null)
            {
                InitializeShell();
            }

            InitializeModules();
        }

        /// <summary>
        /// The logger; a <see cref="TextLogger"/> writing to the debug output by default.
        /// </summary>
        protected virtual ILoggerFacade CreateLogger()
        {
            return new TextLogger();
        }

        /// <summary>
        /// The module catalog; an empty <see cref="Modularity.ModuleCatalog"/> by default.
        /// </summary>
        protected virtual IModuleCatalog CreateModuleCatalog()
        {
            return new ModuleCatalog();
        }

        /// <summary>
        /// Adds the modules to <see cref="ModuleCatalog"/>.
        /// </summary>
        protected virtual void ConfigureModuleCatalog()
        {
        }

        /// <summary>
        /// Registers the application's types; the Prism services are registered before.
        /// </summary>
        protected virtual void ConfigureContainer()
        {
        }

        /// <summary>
        /// Creates the shell (regions declared in it register with the region manager).
        /// </summary>
        protected abstract DependencyObject CreateShell();

        /// <summary>
        /// Shows the shell, typically as the application's main window.
        /// </summary>
        protected virtual void InitializeShell()
        {
        }

        /// <summary>
        /// Initializes the catalog's modules that are not loaded on demand.
        /// </summary>
        protected virtual void InitializeModules()
        {
            foreach (var moduleType in ModuleCatalog.ModuleTypes)
            {
                if (moduleType.GetCustomAttribute<ModuleAttribute>()?.OnDemand == true)
                {
                    continue;
                }

                var moduleName = Modularity.ModuleCatalog.GetModuleName(moduleType);
                try
                {
                    ((IModule)Container.Resolve(moduleType)).Initialize();
                }
                catch (Exception error)
                {
                    Logger.Log($"Module '{moduleName}' failed to initialize: {error}", Category.Exception, Priority.High);
                    throw new InvalidOperationException($"Module '{moduleName}' failed to initialize: {error.Message}", error);
                }

                Logger.Log($"Module '{moduleName}' initialized", Category.Debug, Priority.Low);
            }
        }
    }
}
