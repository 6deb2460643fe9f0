/*
 * Keeps one configured message interface as an event-sourced aggregate. The public constructor
 * packs its settings into an InterfaceCreatedEvent and hands it to ApplyChange. Each public
 * command method checks its input against current state, returns early when nothing would change,
 * and raises one change event. The private Apply overloads, one per event type, copy event values
 * onto the properties; the creation overload also enforces the combination rules, and the change
 * overloads copy the event's Version. The property setters add a second layer of checks: endpoints
 * must be non-null IP addresses or DNS host names, and the external facility must be 1 to 20
 * characters and not "VBECS" in any case. An Incoming interface with no external endpoint counts
 * as one-way, so it may not hold a facility or get an endpoint later.
 */
using System;
using VBECS.Common2.Message;
using VBECS.CQRS.Domain;
using VBECS.Common2.Dto.Interfacing;
using VBECS.Domain.AppServices;
using VBECS.Domain.Entities;
using VBECS.Domain.Events;

namespace VBECS.Domain.DomainModels.Interfacing
{
    public class Interface : AggregateRoot
    {
        private readonly IRequestContext _requestContext;
        private string _externalFacility;
        private VbecsEndPoint _vistaBrokerEndPoint;
        private VbecsEndPoint _externalEndPoint;

        /// <summary>
        /// Stores only the request context and leaves every property unset; the public constructor
        /// never assigns _requestContext.
        /// </summary>
        private Interface(IRequestContext requestContext)
        {
            _requestContext = requestContext;
        }

        public Interface(Guid id, InterfacingTypeEnum type, string displayName,
                         VbecsEndPoint externalEndPoint, VbecsEndPoint vistaBrokerEndPoint, 
                         bool isActive, bool isRequired, string externalFacility
                         = null)

        {
            // DateTimeOffset.Now stamps local time. No rule is checked in the constructor itself,
            // because the combination rules live in Apply(InterfaceCreatedEvent).
            var interfaceCreatedEvent = new InterfaceCreatedEvent(id, type, DateTimeOffset.Now, displayName, 
                                                                  externalEndPoint, vistaBrokerEndPoint,
                                                                  isActive, isRequired, externalFacility);
            ApplyChange(interfaceCreatedEvent);
        }

        void Apply(InterfaceCreatedEvent e)
        {
            // Outgoing interfaces, and Incoming ones with no external endpoint (one-way), must not
            // carry a facility. For example, an Outgoing interface with facility "ABC" throws
            // here.
            if (e.Type == InterfacingTypeEnum.Outgoing ||
                (e.Type == InterfacingTypeEnum.Incoming && e.EndPoint == null))
            {
                if (e.ExternalFacility != null)
                {
                    throw new BusinessException(BusinessExceptionEnum.Error,

                        string.Format("Failed to get interface {0}", DisplayName), new ArgumentException("External facility can't be assigned to one-way interface", "ExternalFacility"));
                }
            }
            
            // This is the converse rule: an Incoming interface with an external endpoint must name
            // a facility. For the two types shown, a facility is therefore present only for
            // Incoming interfaces that have an endpoint.
            if (e.Type == InterfacingTypeEnum.Incoming)
            {
                if (e.EndPoint != null)
                {
                        if (e.ExternalFacility == null)
                        {
                            throw new BusinessException(BusinessExceptionEnum.Error,
                                                        string.Format("Failed to get interface {0}", DisplayName),
                                                        new ArgumentException("External facility is required", "ExternalFacility"));
                        }

                }
            }
            // A required interface must start active. Activate and Deactivate both refuse required
            // interfaces, so this pairing cannot change later.
            if (e.IsRequired && !e.IsActive)
            {
                throw new BusinessException(BusinessExceptionEnum.Error,

                    string.Format("Failed to get interface {0}", DisplayName), new ArgumentException("Required interface can't be inactive", "IsActive"));
            }

            Id = e.Id;
            Type = e.Type;
            DisplayName = e.DisplayName;
            IsActive = e.IsActive;
            IsRequired = e.IsRequired;
            // The endpoint setters throw on null, so a missing endpoint is skipped and the
            // property stays null; that null is how a one-way Incoming interface is represented.
            if (e.EndPoint != null)
            {
                ExternalEndPoint = e.EndPoint;
            }
            if (e.VistaBrokerEndPoint != null)
            {
                VistaBrokerEndPoint = e.VistaBrokerEndPoint;
            }
            // Assigned only where the facility is required, since the setter reads value.Length
            // and cannot take the null that the other cases carry.
            if (e.Type == InterfacingTypeEnum.Incoming && e.EndPoint != null)
            {
                ExternalFacility = e.ExternalFacility;
            }
        }

        /// <summary>
        /// Goes through the ExternalFacility setter, so the reserved-name and length checks also
        /// apply to a facility changed after creation.
        /// </summary>
        private void Apply(InterfaceExternalFacilityChangedEvent e)
        {
            ExternalFacility = e.ExternalFacility;
            Version = e.Version;
        }

        private void Apply(InterfaceExternalEndPointChangedEvent e)
        {
            ExternalEndPoint = e.NewExternalEndPoint;
            Version = e.Version;
        }

        private void Apply(InterfaceActivedEvent e)
        {
            IsActive = true;
            Version = e.Version;
        }

        private void Apply(InterfaceDeActivedEvent e)
        {
            IsActive = false;
            Version = e.Version;
        }

        public InterfacingTypeEnum Type { get; protected set; }

        public string DisplayName { get; protected set; }

        public bool IsActive { get; protected set; }

        public bool IsRequired { get; protected set; }

        public string ExternalFacility
        {
            get { return _externalFacility; }
            protected set
            {
                // Compared ignoring case, so "vbecs" and "Vbecs" are rejected as well.
                if (string.Equals(value, "VBECS", StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new BusinessException(BusinessExceptionEnum.Error,

                        string.Format("Error processing interface {0}: Interface external facility can't be equal \"VBECS\" as it is reserver as VBECS local facility.", DisplayName), new ArgumentException("ExternalFacility"));
                }
                // Accepts 1 to 20 characters: a 20-character value passes and a 21-character one
                // throws.
                if (value.Length < 1 || value.Length > 20)
                {
                    throw new BusinessException(BusinessExceptionEnum.Error,

                        string.Format("Error processing interface {0}: Interface external facility can't be longer then 20 characters.", DisplayName), new ArgumentException("ExternalFacility"));
                }
                _externalFacility = value;
            }
        }

        public VbecsEndPoint VistaBrokerEndPoint
        {
            get
            {
                return _vistaBrokerEndPoint;
            }
            protected set
            {
                // Same rules as ExternalEndPoint: the value must be non-null and addressed by IP
                // address or DNS host name, and any other address type throws.
                if (value == null)
                {
                    throw new BusinessException(BusinessExceptionEnum.Error,
                        string.Format("Error processing interface {0}", DisplayName), new ArgumentException("ExternalEndPoint"));
                }
                if (value.AddressType != Shared.Contracts.VbecsEndPointAddressTypeEnum.IPAddress && value.AddressType != Shared.Contracts.VbecsEndPointAddressTypeEnum.DNSHostName)
                {
                    throw new BusinessException(BusinessExceptionEnum.Error,
                        string.Format("Error processing interface {0}", DisplayName),
                        new ArgumentException("Address type must be IPAddress or DnsHostName", "ExternalEndPoint"));
                }
                _vistaBrokerEndPoint = value;
            }
        }

        public VbecsEndPoint ExternalEndPoint
        {
            get
            {
                return _externalEndPoint;
            }
            protected set
            {
                if (value == null)
                {
                    throw new BusinessException(BusinessExceptionEnum.Error,
                        string.Format("Error processing interface {0}", DisplayName), new ArgumentException("ExternalEndPoint"));
                }
                if (value.AddressType != Shared.Contracts.VbecsEndPointAddressTypeEnum.IPAddress && value.AddressType != Shared.Contracts.VbecsEndPointAddressTypeEnum.DNSHostName)
                {
                    throw new BusinessException(BusinessExceptionEnum.Error,
                        string.Format("Error processing interface {0}", DisplayName),
                        new ArgumentException("Address type must be IPAddress or DnsHostName", "ExternalEndPoint"));
                }
                _externalEndPoint = value;
            }
        }

        /// <summary>
        /// A required interface must stay active, so both Activate and Deactivate throw for it even
        /// when the state would not change. Otherwise, an interface that is already active returns
        /// without raising an event.
        /// </summary>
        public void Activate(byte[] version)
        {
            if (IsRequired)
            {
                throw new BusinessException(BusinessExceptionEnum.Error,
                        string.Format("Can't activate required interface {0}", DisplayName));
            }
            if (IsActive) 
            {
                return;
            }
            ApplyChange(new InterfaceActivedEvent(Id, version));
        }

        /// <summary>
        /// Mirrors Activate: it throws for required interfaces and raises nothing when the
        /// interface is already inactive.
        /// </summary>
        public void Deactivate(byte[] version)
        {
            if (IsRequired)
            {
                throw new BusinessException(BusinessExceptionEnum.Error,
                        string.Format("Can't DeActivate required interface {0}", DisplayName));
            }
            if (!IsActive)
            {
                return;
            }
            ApplyChange(new InterfaceDeActivedEvent(Id, version));
        }

        public void AssignNewVistaBrokerEndPoint(VbecsEndPoint vistaBrokerEndPoint, byte[] version)
        {
            if (vistaBrokerEndPoint == null)
            {
                throw new BusinessException(BusinessExceptionEnum.Error,
                    string.Format("Can't assign vista broker endpoint for interface {0}", DisplayName),
                    new ArgumentNullException("vistaBrokerEndPoint"));
            }

            // Only Outgoing interfaces take a VistA broker endpoint; Incoming ones throw whatever
            // their endpoint state.
            if (Type != InterfacingTypeEnum.Outgoing)
            {
                throw new BusinessException(BusinessExceptionEnum.Error,
                    string.Format("Can't assign vista broker endpoint for interface {0}", DisplayName));
            }

            // Static Equals first checks for the same reference and for nulls, then calls the
            // endpoint's own Equals. A match returns without testing the connection or raising an
            // event.
            if (Equals(vistaBrokerEndPoint, VistaBrokerEndPoint))
            {
                return;
            }

            // The connection test runs before any assignment, so if it throws, the stored endpoint
            // is unchanged and no event is raised. The setter's address-type check also runs
            // before the event.
            vistaBrokerEndPoint.TestConnection();
            VistaBrokerEndPoint = vistaBrokerEndPoint;
            ApplyChange(new InterfaceVistaBrokerEndPointChangedEvent(Id, VistaBrokerEndPoint, version));
        }

        public void AssignNewExternalEndPoint(VbecsEndPoint externalEndPoint, byte[] version)
        {
            if (externalEndPoint == null)
            {
                throw new BusinessException(BusinessExceptionEnum.Error,
                    string.Format("Can't assign external endpoint for interface {0}", DisplayName),
                    new ArgumentNullException("externalEndPoint"));
            }
            // An Incoming interface created without an endpoint stays one-way. Outgoing
            // interfaces, and Incoming ones that already have an endpoint, may change it.
            if (Type == InterfacingTypeEnum.Incoming && ExternalEndPoint == null)
            {
                throw new BusinessException(BusinessExceptionEnum.Error,
                    string.Format("Can't assign external endpoint for one-way interface {0}", DisplayName));
            }

            if (Equals(externalEndPoint, ExternalEndPoint))
            {
                return;
            }

            // Follows the same order as the broker endpoint: the connection is tested, then the
            // validating setter assigns the value, and only then is the event raised.
            externalEndPoint.TestConnection();
            ExternalEndPoint = externalEndPoint;
            ApplyChange(new InterfaceExternalEndPointChangedEvent(Id, externalEndPoint, version));
        }

        public void AssignNewExternalFacility(string externalFacility, byte[] version)
        {
            // Null and empty values are rejected here, but whitespace is not and goes on to the
            // setter's length check.
            if (string.IsNullOrEmpty(externalFacility))
            {
                throw new BusinessException(BusinessExceptionEnum.Error,
                    string.Format("Can't assign empty external facility for interface {0}", DisplayName),
                    new ArgumentException("ExternalFacility"));

            }
            // One-way Incoming interfaces cannot hold a facility, matching the rule enforced at
            // creation.
            if (Type == InterfacingTypeEnum.Incoming && ExternalEndPoint == null)
            {
                throw new BusinessException(BusinessExceptionEnum.Error,
                    string.Format("Can't assign external facility for one-way interface {0}", DisplayName));
            }

            // The comparison ignores case, so changing "abc" to "ABC" counts as no change and
            // raises no event.
            if (string.Equals(externalFacility, ExternalFacility, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            // The property is not set here. It changes through
            // Apply(InterfaceExternalFacilityChangedEvent), where the setter's checks run.
            ApplyChange(new InterfaceExternalFacilityChangedEvent(Id, externalFacility, version));
        }
    }
}
