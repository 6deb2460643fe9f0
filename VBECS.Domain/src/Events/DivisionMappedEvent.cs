/*
 * Records that a division was mapped to the Id in MappedId. Version is an optional parameter that
 * defaults to null, so callers may leave it out.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class DivisionMappedEvent : IEvent
    {
        public DivisionMappedEvent(Guid id, Guid mappedId, byte[] version = null)
        {
            Id = id;
            Version = version;
            MappedId = mappedId;
        }

        #region IEvent Members
        public Guid Id { get; set; }
        public Guid MappedId { get; set; }
        /// <summary>
        /// The constructor does not set this.
        /// </summary>
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }
        #endregion
    }
}
