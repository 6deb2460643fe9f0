/*
 * Records that a division now belongs to another facility. It holds the new facility Id beside the
 * division Id and Version, and every property has a public setter.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class DivisionFacilityChangedEvent : IEvent
    {
        public DivisionFacilityChangedEvent(Guid id, Guid newFacilityId, byte[] version)
        {
            Id = id;
            Version = version;
            NewFacilityId = newFacilityId;

        }

        #region IEvent Members
        public Guid Id { get; set; }
        public Guid NewFacilityId { get; set; }
        /// <summary>
        /// The constructor does not set this, so it remains default(DateTimeOffset) until assigned.
        /// </summary>
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion
    }
}
