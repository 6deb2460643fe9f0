/*
 * Prism event published with the logged-in principal and a production flag. The single payload
 * constructor sets both values, and their private setters keep subscribers from reassigning them.
 */
using Prism.Events;
using VBECS.Common2.ClientContext;

namespace VBECS.Contract.Events
{
    public class VbecsLoginEvent: PubSubEvent<VbecsLoginEventPayload>
    {}

    public class VbecsLoginEventPayload
    {
        public IPrincipal Principal
        {
            get;
            private set;
        }

        public bool IsProd
        {
            get;
            private set;
        }

        public VbecsLoginEventPayload(IPrincipal principal, bool isProd)
        {
            Principal = principal;
            IsProd = isProd;
        }
    }
}
