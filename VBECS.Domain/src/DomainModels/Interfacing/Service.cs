/*
 * Models a listener service as an event-sourced aggregate. Its state is set only by Apply, from a
 * ServiceCreatedEvent, and each Assign method builds a change event carrying the service's id and
 * the caller's version bytes and passes it to ApplyChange instead of setting properties itself.
 */
using VBECS.Common2.Dto.Interfacing;
using VBECS.CQRS.Domain;
using VBECS.Domain.AppServices;
using VBECS.Domain.Entities;
using VBECS.Domain.Events;

namespace VBECS.Domain.DomainModels.Interfacing
{
    /// <summary>
    /// A VBECS listener service (HL7 or VistALink): its end point and, for HL7, its alert address and data transmission controls
    /// </summary>
    public class Service : AggregateRoot
    {
        private readonly IRequestContext _requestContext;

        private Service(IRequestContext requestContext)
        {
            _requestContext = requestContext;
        }

        /// <summary>
        /// Copies every field of the created event onto the aggregate, including Version, which
        /// none of the Assign methods set directly.
        /// </summary>
        void Apply(ServiceCreatedEvent e)
        {
            Id = e.Id;
            Type = e.Type;
            DisplayName = e.DisplayName;
            WindowsServiceName = e.WindowsServiceName;
            EndPoint = e.EndPoint;
            Version = e.Version;
        }

        public InterfacingTypeEnum Type { get; protected set; }

        public string DisplayName { get; protected set; }

        public string WindowsServiceName { get; protected set; }

        public VbecsEndPoint EndPoint { get; protected set; }

        public void AssignNewPortNumber(int portNumber, byte[] version)
        {
            // Keeps the current end point's address and replaces only its port, so EndPoint must
            // already be set, as Apply does, or this line throws; the Windows service name goes
            // into the event unchanged.
            ApplyChange(new ServiceEndPointChangedEvent(Id, new VbecsEndPoint(portNumber, EndPoint.Address), WindowsServiceName, version));
        }

        public void AssignNewAlertsEmail(string alertsEmail, byte[] version)
        {
            ApplyChange(new ServiceAlertsEmailChangedEvent(Id, alertsEmail, version));
        }

        public void AssignNewDataTransmissionControls(int ackTimeout, int retransmitAttempts, byte[] version)
        {
            ApplyChange(new ServiceDataTransmissionControlsChangedEvent(Id, ackTimeout, retransmitAttempts, version));
        }
    }
}
