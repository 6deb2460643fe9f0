/*
 * Registers the module's two views under the names used in its navigation URIs and makes the
 * divisions presenter a single container-held instance reachable by interface and by concrete
 * type. It then adds a navigation-bar button that targets both views. Finally it builds the
 * presenter during Initialize, before any page asks for it.
 */
using Prism.Logging;
using Prism.Modularity;
using VBECS.Module.ConfigureDivisions.Presenters;
using Unity;
using Unity.Lifetime;

namespace VBECS.Module.ConfigureDivisions
{
    [Module(ModuleName = "VBECS.Module.ConfigureDivisions", OnDemand = false)]
    public class ConfigureDivisionsModule : IModule
    {
        private readonly IUnityContainer _container = null;
        private readonly ILoggerFacade _logger = null;

        public ConfigureDivisionsModule(IUnityContainer container, ILoggerFacade logger)
        {
            _logger = logger;
            _container = container;
        }

        public void Initialize()
        {
            _logger.Log(string.Format("Initialize: {0} Module", "VBECS.Module.ConfigureDivisions"), category: Category.Debug, priority: Priority.Low);

            // Registering against object with a name lets Prism navigation resolve the view from
            // the same string used in the URIs passed to AddButton below.
            _container.RegisterType<object, Views.ConfigureDivisionsView>("ConfigureDivisionsView");
            _container.RegisterType<object, Views.ConfigureDivisionView>("ConfigureDivisionView");

            // Registering type as ContainerControlledLifetimeManager(Singleton) to persist changes in Presenter.
            // Unity 5 keeps the concrete type apart from the mapping: the division page takes the concrete presenter, the list the interface, one and the same.
            _container.RegisterFactory<DivisionsPresenter>(c => c.Resolve<Contract.Interfaces.IDivisionsPresenter>());
            // The factory above resolves through this mapping, so both the concrete type and the
            // interface return this one instance; a transient registration here would split them.
            _container.RegisterType<Contract.Interfaces.IDivisionsPresenter, DivisionsPresenter>(new ContainerControlledLifetimeManager());
            _container.Resolve<Contract.Interfaces.INavigationBarPresenter>().AddButton("Edit Divisions", "Edit blood bank division details", "EditDivisionsButtonImage",
                new[] { new System.Uri("ConfigureDivisionsView", System.UriKind.RelativeOrAbsolute), new System.Uri("ConfigureDivisionView", System.UriKind.RelativeOrAbsolute)}, false, true, true, 1);
            
            // Resolving now forces the singleton to be created at module start instead of on first
            // navigation.
            _container.Resolve<Contract.Interfaces.IDivisionsPresenter>();

        }
    }
}
