/*
 * Records that a VistA division was mapped to the division Id. It stores the division code and
 * name exactly as given, and every property has a public setter.
 */
using System;
using Microsoft.Practices.ObjectBuilder2;
using VBECS.CQRS.Events;

namespace VBECS.Domain.Events
{
    public class VistADivisionMappedEvent : IEvent
    {
        public VistADivisionMappedEvent(Guid id, string divisionCode, string divisionName, byte[] version)
        {
            Id = id;
            Version = version;

            DivisionCode = divisionCode;
            DivisionName = divisionName;
        }

        #region IEvent Members
        public Guid Id { get; set; }
        public string DivisionCode { get; set; }
        public string DivisionName { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
        public byte[] Version { get; set; }
        #endregion
    }
}
