/*
 * Prism event signalling that the VistALink connection was lost; its payload is empty.
 */
using Prism.Events;

namespace VBECS.Contract.Events
{
    public class VistALinkConnectionLostEvent: PubSubEvent<VistALinkConnectionLostEventPayload>
    {}

    public class VistALinkConnectionLostEventPayload
    {
        public VistALinkConnectionLostEventPayload()
        {}
    }
}
