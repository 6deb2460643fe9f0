/*
 * Translates interface aggregate events into writes against the legacy configuration and end point
 * stores, and rebuilds an interface aggregate from what those stores currently hold. Save checks
 * the event against each supported type in turn and acts on the first match. Activation and
 * facility changes become HL7 service configuration values whose keys embed the interface name,
 * while end point changes update an end point row by its numeric id. Get does not replay stored
 * history: it reads the interface as it is now and wraps it in one InterfaceCreatedEvent, or
 * returns an empty list when the id is unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VBECS.CQRS.Events;
using VBECS.Domain.Entities;
using VBECS.Domain.Events;
using VBECS.Domain.ReadModels.Interfacing;
using VBECS.Domain.RepositoryContracts;
using VBECS.LegacyRepository.Repository;
using VBECS.RepositoryDomain.Interfaces;
using VBECS.Shared.Contracts;

namespace VBECS.LegacyRepository.EventStore
{
	internal partial class InterfaceEventStore: IEventStore
	{
		/// <summary>
		/// Source of interface records: Save looks up interface names and end point ids here, and
		/// Get reads the full interface state.
		/// </summary>
		private readonly IInterfaceRepository _interfaceRepository;
		private readonly IGlobalConfigurationRepository _globalConfigurationRepository;
		private readonly IVbecsEndPointRepository _vbecsEndPointRepository;

		public InterfaceEventStore(IInterfaceRepository interfaceRepository,
			IGlobalConfigurationRepository globalConfigurationRepository,
			IVbecsEndPointRepository vbecsEndPointRepository)
		{
			if (interfaceRepository == null)
				throw new ArgumentNullException(nameof(interfaceRepository));
			if (globalConfigurationRepository == null)
				throw new ArgumentNullException(nameof(globalConfigurationRepository));
			if (vbecsEndPointRepository == null)
				throw new ArgumentNullException(nameof(vbecsEndPointRepository));

			_interfaceRepository = interfaceRepository;
			_globalConfigurationRepository = globalConfigurationRepository;
			_vbecsEndPointRepository = vbecsEndPointRepository;
		}

		public void Save(IEvent @event)
		{
			if (@event is InterfaceCreatedEvent createdEvent)
			{
				create_vbecs_interface(createdEvent);
				return;
			}

			if (@event is InterfaceActivedEvent activedEvent)
			{
				// Single throws unless exactly one interface has this id. For an interface named
				// Lab the key is Interface_Lab_IsActive and the stored value is the string True.
				var vbecsInterface = _interfaceRepository.GetInterfaces().Single(x => x.Id == activedEvent.Id);
				_globalConfigurationRepository.Update(ApplicationNames.Hl7Service, $"Interface_{vbecsInterface.Name}_IsActive", bool.TrueString);
				return;
			}

			if (@event is InterfaceDeActivedEvent deActivedEvent)
			{
				var vbecsInterface = _interfaceRepository.GetInterfaces().Single(x => x.Id == deActivedEvent.Id);
				_globalConfigurationRepository.Update(ApplicationNames.Hl7Service, $"Interface_{vbecsInterface.Name}_IsActive", bool.FalseString);
				return;
			}

			if (@event is InterfaceExternalFacilityChangedEvent externalFacilityChangedEvent)
			{
				var facilityId = externalFacilityChangedEvent.ExternalFacility;
				var interfaceName = _interfaceRepository.GetInterfaces().Single(x => x.Id == externalFacilityChangedEvent.Id).Name;
				_globalConfigurationRepository.Update(ApplicationNames.Hl7Service, $"Interface_{interfaceName}_FacilityID", facilityId);
				return;
			}

			if (@event is InterfaceExternalEndPointChangedEvent externalEndPointChangedEvent)
			{
				var vbecsEndPoint = externalEndPointChangedEvent.NewExternalEndPoint;
				// The end point id comes from an interface-to-end-point mapping read through the
				// concrete InterfaceRepository, so the injected repository must be that type and
				// the interface id must be present in the mapping.
				var endPointId = ((InterfaceRepository)_interfaceRepository).getInterfaceToEndPointIdMapping()[externalEndPointChangedEvent.Id];

				_vbecsEndPointRepository.Update(vbecsEndPoint, endPointId);
				return;
			}

			if (@event is InterfaceVistaBrokerEndPointChangedEvent vistaBrokerEndPointChangedEvent)
			{
				var vbecsEndPoint = vistaBrokerEndPointChangedEvent.NewVistaBrokerEndPoint;

				// The Vista broker end point id is not stored per interface. It is the numeric
				// value of the single Vbecs configuration item keyed
				// Interface_Vista_BrokerEndPoint, so a value of 7 updates end point row 7, and
				// int.Parse throws if the value is not an integer.
				var configurationItem = _globalConfigurationRepository.GetByApplicationName(ApplicationNames.Vbecs).Single(x => x.Id.Key == "Interface_Vista_BrokerEndPoint");
				var endPointId = int.Parse(configurationItem.Value);

				_vbecsEndPointRepository.Update(vbecsEndPoint, endPointId);
				return;
			}

			// Event types not handled above are rejected rather than silently ignored.
			throw new NotSupportedException();
		}

		public IEnumerable<IEvent> Get(Guid aggregateId, int fromVersion)
		{
            var interfaceAdmin = _interfaceRepository.GetInterfaces().FirstOrDefault(x => x.Id == aggregateId);
            // The event timestamp is the current time, not the interface's creation time. The
            // broker end point and facility are null unless the external attributes are the
            // VistALink or HL7 variant respectively.
            return interfaceAdmin != null
                ? new List<IEvent> {
                    new InterfaceCreatedEvent(
                        interfaceAdmin.Id, 
                        interfaceAdmin.Type, 
                        DateTimeOffset.UtcNow, 
                        interfaceAdmin.DisplayName,
                        interfaceAdmin.ExternalAttributes?.EndPoint,
                        (interfaceAdmin.ExternalAttributes as ExternalVistALinkAttributes)?.BrokerEndPoint,
                        interfaceAdmin.IsActive,
                        interfaceAdmin.IsRequired,
                        (interfaceAdmin.ExternalAttributes as ExternalHl7Attributes)?.Facility
                        )
                } : new List<IEvent>();
        }
	}
}
