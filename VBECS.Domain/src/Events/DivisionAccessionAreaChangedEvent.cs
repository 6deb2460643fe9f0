/*
 * Carries a division's new accession area as a get-only int fixed at construction, next to the
 * settable Id and Version the event contract requires.
 */
using System;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class DivisionAccessionAreaChangedEvent : IEvent
    {
        public DivisionAccessionAreaChangedEvent(Guid id, int newAccessionArea, byte[] version)
        {
            Id = id;
            NewAccessionArea = newAccessionArea;
            Version = version;
        }

        #region IEvent Members

        public Guid Id { get; set; }
        public int NewAccessionArea { get; }
        /// <summary>
        /// The constructor does not set TimeStamp, so it stays at its default until assigned.
        /// </summary>
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }

        #endregion
    }
}
