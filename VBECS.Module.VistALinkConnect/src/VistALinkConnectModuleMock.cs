/*
 * Mock variant of the VistALink connection module, carrying the same module name. It makes the
 * same dialog mappings and registrations as the real module, but always binds the authentication
 * service to the mock implementation. It takes no app-settings dependency, so no PIV choice is
 * made.
 */
using Unity;
using Unity.Lifetime;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Modularity;
using Prism.Regions;

using renrelio.vbecs.Control.DialogService;

using VBECS.Common2.ClientContext;
using VBECS.Contract.Interfaces;
using VBECS.Module.VistALinkConnect.Context;
using VBECS.Module.VistALinkConnect.Service;
using VBECS.Module.VistALinkConnect.ViewModels;
using VBECS.Module.VistALinkConnect.Views;


namespace VBECS.Module.VistALinkConnect
{
    [Module(ModuleName = "VBECS.Module.VistALinkConnect", OnDemand = false)]
    public class VistALinkConnectModuleMock : IModule
    {
        private readonly IUnityContainer _container;
        private readonly ILoggerFacade _logger;

        public VistALinkConnectModuleMock(IUnityContainer container, ILoggerFacade logger)
        {
            _logger = logger;
            _container = container;
        }

        public void Initialize()
        {
            _logger.Log("Initialize: " + "VBECS.Module.VistALinkConnect" + " Module (Mock)", Category.Debug, Priority.Low);

            DialogService.Instance.RegisterWindowViewModelMapping(typeof(AccessVerifyViewModel), typeof(AccessVerifyView));
            DialogService.Instance.RegisterWindowViewModelMapping(typeof(ChangeAccessVerifyViewModel), typeof(ChangeAccessVerifyView));
            DialogService.Instance.RegisterWindowViewModelMapping(typeof(VistAPropertiesViewModel), typeof(VistAPropertiesView));

            _container.RegisterType<IVistAUserIdentityManager, VistAUserIdentityManager>(new ContainerControlledLifetimeManager());
            // A singleton like the real registration, so the status view model and its connect
            // command still share one mock instance.
            _container.RegisterType<IVistALinkAuthenticationService, VistALinkAuthenticationServiceMock>(new ContainerControlledLifetimeManager());
            // Transient, as in the real module, so each resolve builds a new token.
            _container.RegisterType<IAuthenticationToken, SSOAuthenticationToken>();

            // Register view for status bar by name
            _container.RegisterType<object, VistALinkStatusView>("VistALinkStatusView");
            // Places the status view in the same admin status region, after the services its view
            // model needs are registered.
            _container.Resolve<IRegionViewRegistry>().RegisterViewWithRegion("VbecsAdmin.StatusRegion", typeof(VistALinkStatusView));
        }
    }
}
