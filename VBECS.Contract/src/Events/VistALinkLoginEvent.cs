/*
 * Prism event carrying the VistA user identity after a VistALink login. The payload sets the
 * identity only in its constructor, so it is read-only to subscribers.
 */
using Prism.Events;
using VBECS.Common2.ClientContext;

namespace VBECS.Contract.Events
{
    public class VistALinkLoginEventPayload
    {
        public IVistAUserIdentity UserIdentity
        {
            get;
            private set;
        }

        public VistALinkLoginEventPayload(IVistAUserIdentity userIdentity)
        {
            UserIdentity = userIdentity;
        }
    }

    public class VistALinkLoginEvent: PubSubEvent<VistALinkLoginEventPayload>
    {}
}
