using System;
using Prism.Events;
using VBECS.Common2.ClientContext;
using VBECS.Contract.Events;

namespace VBECS.Admin
{
    /// <summary>
    /// The user of this client: the Windows login, the principal and environment of the VBECS sign-on, and the VistA
    /// identity of the VistALink sign-on
    /// </summary>
    public class UserContext : IUserContext, IOSIdentity
    {
        public UserContext(IEventAggregator eventAggregator)
        {
            eventAggregator.GetEvent<VistALinkLoginEvent>().Subscribe(payload => VistAUserIdentity = payload.UserIdentity);
            eventAggregator.GetEvent<VbecsLoginEvent>().Subscribe(payload => Principal = payload.Principal);
        }

        public IOSIdentity OSIdentity => this;

        public string LogonUserName => Environment.UserName;

        public IVistAUserIdentity VistAUserIdentity { get; private set; }

        public string CurrentDivisionCode { get; set; }

        public IPrincipal Principal { get; private set; }

        public IVbecsEnvironment VbecsEnvironment { get; set; }
    }
}
