/*
 * Prism event whose payload names either one toast by Id or all toasts through CloseAll. Each
 * constructor sets only one of the two and leaves the other at its default.
 */
using System;
using Prism.Events;

namespace VBECS.Contract.Events
{
    public class CloseToastMessagesEvent : PubSubEvent<CloseToastMessagesEventPayload>
    {}

    public class CloseToastMessagesEventPayload
    {

        public Guid Id { get; private set; }

        public bool CloseAll { get; private set; }

        public CloseToastMessagesEventPayload(Guid id)
        {
            Id = id;
        }

        public CloseToastMessagesEventPayload(bool closeAll)
        {
            CloseAll = closeAll;
        }
    }
}
