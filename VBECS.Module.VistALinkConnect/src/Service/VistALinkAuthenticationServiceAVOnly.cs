/*
 * Authentication service variant for access/verify sign-on that keeps the behavior of
 * VistALinkAuthenticationService except PIV token retrieval, which this override turns off.
 */
using Unity;
using Prism.Events;
using Prism.Logging;
using VBECS.Common2.ClientContext;
using VBECS.Common2.ServiceContract;
using VBECS.Module.VistALinkConnect.ViewModels;
using VBECS.Shared.Contracts;

namespace VBECS.Module.VistALinkConnect.Service
{
    internal class VistALinkAuthenticationServiceAVOnly : VistALinkAuthenticationService
    {
        private readonly IUnityContainer _container;

        public VistALinkAuthenticationServiceAVOnly(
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

        /// <summary>
        /// Returns null for every endpoint, so the base class never receives a PIV token from this
        /// variant, whatever endpoint it asks about.
        /// </summary>
        protected override string get_token_piv(IVbecsEndPoint endPoint)
        {
            return null;
        }
    }
}
