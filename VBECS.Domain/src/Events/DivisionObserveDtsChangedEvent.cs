/*
 * Carries a division's new ObserveDts flag. Like Id and Version, the flag keeps a public setter,
 * and the constructor leaves TimeStamp for the caller to assign.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class DivisionObserveDtsChangedEvent : IEvent
    {
        public DivisionObserveDtsChangedEvent(Guid id, bool newObserveDts, byte[] version)
        {
            Id = id;
            Version = version;
            NewObserveDts = newObserveDts;
        }

        #region IEvent Members
        public Guid Id { get; set; }
        public bool NewObserveDts { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion
    }
}
