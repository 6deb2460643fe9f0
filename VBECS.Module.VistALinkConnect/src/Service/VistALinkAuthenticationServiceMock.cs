/*
 * Authentication service variant that, like the access/verify-only one, supplies no PIV token, and
 * replaces the access/verify prompt with a modal dialog whose view model is flagged as PIV mode.
 * The view model comes from the Unity container given to the constructor, which is kept in
 * _container for that purpose.
 */
using System.Windows;
using renrelio.vbecs.Control.DialogService;
using Unity;
using Prism.Events;
using Prism.Logging;
using VBECS.Common2.ClientContext;
using VBECS.Common2.ServiceContract;
using VBECS.Module.VistALinkConnect.ViewModels;
using VBECS.Shared.Contracts;

namespace VBECS.Module.VistALinkConnect.Service
{
    internal class VistALinkAuthenticationServiceMock : VistALinkAuthenticationService
    {
        private readonly IUnityContainer _container;

        public VistALinkAuthenticationServiceMock(
            IServiceAdapter<IVistAAuthenticationService> authService,
            IUserContext userContext,
            IUnityContainer container,
            ILoggerFacade logger,
            IEventAggregator eventAggregator,
            IServiceAdapter<IInterfacesService> interfaceService)
            : base(
                  authService,
                  userContext,
                  container,
                  logger,
                  eventAggregator,
                  interfaceService)
        {
            _container = container;
        }

        protected override string get_token_piv(IVbecsEndPoint endPoint)
        {
            return null;
        }

        /// <summary>
        /// Resolves the view model, fills in the server info and PIV flag, shows it modally, and
        /// returns it only if the user confirmed the dialog.
        /// </summary>
        protected override AccessVerifyViewModel get_access_verify(Common2.Dto.VistALink.VistAServerInfoDto vistAServerInfo)
        {
            AccessVerifyViewModel vm = _container.Resolve<AccessVerifyViewModel>();

            vm.VistAServerInfo = vistAServerInfo;
            vm.PivMode = true;

            // Captured by the lambda below; Invoke runs synchronously, so the dialog result is
            // stored here before the check that follows.
            bool? result = false;

            // WPF windows must be created on the UI thread; Invoke marshals the call there and
            // blocks this thread until the dialog closes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                result = DialogService.Instance.ShowDialog(vm);
            });

            // Both false and null, meaning the dialog closed without a result, count as
            // cancellation and yield null.
            if (result != true)
            {
                return null;
            }

            return vm;
        }
    }
}
