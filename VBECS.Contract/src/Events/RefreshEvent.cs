/*
 * Prism event for refresh requests; its payload carries no data.
 */
using Prism.Events;

namespace VBECS.Contract.Events
{
    public class RefreshEvent: PubSubEvent<RefreshEventPayload>
    {}

    public class RefreshEventPayload
    {
        public RefreshEventPayload()          {}
    }
}
