/*
 * Event that creates a Division, carrying its code, name, state list and version. Division's
 * handler for this event does the remaining validation.
 */
using System;
using System.Collections.Generic;
using VBECS.CQRS.Events;
using VBECS.Domain.DomainModels.Division;

namespace VBECS.Domain.Events
{
    public class DivisionCreatedEvent : IEvent
    {
        public DivisionCreatedEvent(Guid id, DateTimeOffset timeStamp, string divisionCode, string divisionName,
            IList<IDivisionState> divisionStates, byte[] version = null)
        {
            // Only null is rejected here; an empty code reaches Division, which throws for it.
            if (divisionCode == null) throw new ArgumentNullException(nameof(divisionCode));

            Id = id;
            TimeStamp = timeStamp;
            DivisionCode = divisionCode;
            DivisionName = divisionName;
            Version = version;
            // A null list becomes empty, so Division reports "should be defined or mapped" rather
            // than failing on null.
            DivisionStates = divisionStates ?? new List<IDivisionState>();
        }

        public Guid Id { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        public string DivisionCode { get; }
        public string DivisionName { get; }

        public IList<IDivisionState> DivisionStates { get; }
    }
}
