/*
 * Registers the VistALink connection module's services and views with Prism and Unity when the
 * module loads. Initialize maps the three dialog view models to their windows in DialogService. It
 * registers the identity manager and an authentication service as container singletons, then
 * places the status view in the admin status region. Which authentication implementation is used
 * depends on the BypassPivLogon setting, read through the injected presenter.
 */
using Unity;
using Unity.Lifetime;
using Prism.Logging;
using Prism.Modularity;
using Prism.Regions;
using VBECS.Common2.ClientContext;
using VBECS.Contract.Interfaces;
using VBECS.Module.VistALinkConnect.Context;
using VBECS.Module.VistALinkConnect.Service;
using VBECS.Module.VistALinkConnect.ViewModels;
using VBECS.Module.VistALinkConnect.Views;
using renrelio.vbecs.Control.DialogService;

namespace VBECS.Module.VistALinkConnect
{
    [Module(ModuleName = "VBECS.Module.VistALinkConnect", OnDemand = false)]
    public class VistALinkConnectModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly ILoggerFacade _logger;
        private readonly IAppSettingsPresenter _appSettingsPresenter;

        public VistALinkConnectModule(IUnityContainer container, ILoggerFacade logger, IAppSettingsPresenter appSettingsPresenter)
        {
            _logger = logger;
            _container = container;
            _appSettingsPresenter = appSettingsPresenter;
        }

        public void Initialize()
        {
            _logger.Log("Initialize: " + "VBECS.Module.VistALinkConnect" + " Module", Category.Debug, Priority.Low);

            DialogService.Instance.RegisterWindowViewModelMapping(typeof(AccessVerifyViewModel), typeof(AccessVerifyView));
            DialogService.Instance.RegisterWindowViewModelMapping(typeof(ChangeAccessVerifyViewModel), typeof(ChangeAccessVerifyView));
            DialogService.Instance.RegisterWindowViewModelMapping(typeof(VistAPropertiesViewModel), typeof(VistAPropertiesView));

            // A container-controlled lifetime gives one shared instance per container, so every
            // consumer sees the same identity and token.
            _container.RegisterType<IVistAUserIdentityManager, VistAUserIdentityManager>(new ContainerControlledLifetimeManager());

            // When this setting is true, the access/verify-only implementation is registered;
            // otherwise the standard one is. Either way it is a singleton, so the status view
            // model's constructor and its connect command use the same instance.
            if (_appSettingsPresenter.BypassPivLogon)
            {
                _container.RegisterType<IVistALinkAuthenticationService, VistALinkAuthenticationServiceAVOnly>(new ContainerControlledLifetimeManager());
            }
            else
            {
                _container.RegisterType<IVistALinkAuthenticationService, VistALinkAuthenticationService>(new ContainerControlledLifetimeManager());
            }
            // No lifetime manager is given, so the container builds a new token on each resolve.
            _container.RegisterType<IAuthenticationToken, SSOAuthenticationToken>();

            // Register view for status bar by name
            _container.RegisterType<object, VistALinkStatusView>("VistALinkStatusView");
            // Done last, after the services that the status view model takes in its constructor
            // are registered.
            _container.Resolve<IRegionViewRegistry>().RegisterViewWithRegion("VbecsAdmin.StatusRegion", typeof(VistALinkStatusView));
        }
    }
}
