using System.Linq;
using Unity;
using VBECS.Common2.ClientContext;
using VBECS.Common2.ServiceContract;
using VBECS.Domain.AppServices;
using VBECS.Domain.Service;

namespace VBECS.Domain.Services
{
    /// <summary>
    /// Base for the domain services. UnitOfWork calls CheckAccessCore before any work runs and
    /// rejects the call when it returns false.
    /// </summary>
    public class ServiceBase : IAuthorizationManager, IContract
    {
        protected readonly IRequestContext RequestContext;
        protected readonly IUnityContainer Container;

        public ServiceBase(IRequestContext requestContext, IUnityContainer container)
        {
            RequestContext = requestContext;
            Container = container;
        }

        /// <summary>
        /// The default denies everyone except System and SystemManager. Derived services override
        /// this to open or tighten access.
        /// </summary>
        public virtual bool CheckAccessCore()
        {
            // Check for valid user, ALL SERVICES
            if (RequestContext.UserContext?.OSIdentity == null)
                return false;

            // Access granted if principal role is System or Full Privilege
            if (RequestContext.UserContext.Principal?.Roles.Any(
                x => x == UserRoles.System || x == UserRoles.SystemManager) == true)
                return true;

            // Other services will have to override this method to authorize principal access
            return false;
        }
    }
}
