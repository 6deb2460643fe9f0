/*
 * Does the same translation for service aggregates. Save turns end point, alert email and data
 * transmission changes into an update of an end point row or of HL7 service configuration values,
 * and throws NotSupportedException for any other event. Get rebuilds a service from its current
 * state as one ServiceCreatedEvent, whose interfacing type and optional fields depend on the kind
 * of service found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VBECS.Common2.Dto.Interfacing;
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
	internal class ServiceEventStore: IEventStore
	{
		private readonly IInterfaceRepository _interfaceRepository;
		private readonly IGlobalConfigurationRepository _globalConfigurationRepository;
		private readonly IVbecsEndPointRepository _vbecsEndPointRepository;

		public ServiceEventStore(IInterfaceRepository interfaceRepository,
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
			if (@event is ServiceEndPointChangedEvent endPointChangedEvent)
			{
				var vbecsEndPoint = endPointChangedEvent.NewEndPoint;
				// The end point row is found through the interface-to-end-point mapping on the
				// concrete InterfaceRepository, keyed by the service aggregate id.
				var endPointId = ((InterfaceRepository)_interfaceRepository).getInterfaceToEndPointIdMapping()[@event.Id];

				_vbecsEndPointRepository.Update(vbecsEndPoint, endPointId);
				return;
			}

			if (@event is ServiceAlertsEmailChangedEvent alertsEmailChangedEvent)
			{
				var email = alertsEmailChangedEvent.NewAlertsEmail;
				// The key carries no service id, so there is one alert address at HL7 service
				// level, not one per service.
				_globalConfigurationRepository.Update(ApplicationNames.Hl7Service, "VBECS_EmailAlertAddress", email);
				return;
			}

			if (@event is ServiceDataTransmissionControlsChangedEvent dataControlChangedEvent)
			{
				var ackTimeout = dataControlChangedEvent.NewAckTimeout;
				var retransmits = dataControlChangedEvent.NewRetransmitAttempts;

				// Both settings are written in their ToString form as two separate configuration
				// updates.
				_globalConfigurationRepository.Update(ApplicationNames.Hl7Service, "VBECS_AckTimeout", ackTimeout.ToString());
				_globalConfigurationRepository.Update(ApplicationNames.Hl7Service, "VBECS_ReTransmitAttempts", retransmits.ToString());
				return;
			}

			throw new NotSupportedException();
		}

		public IEnumerable<IEvent> Get(Guid aggregateId, int fromVersion)
		{
			var service = _interfaceRepository.GetServices().FirstOrDefault(x => x.Id == aggregateId);
			if (service == null) return new List<IEvent>();

			// VistALink services are reported as VistaWebService without transmission or alert
			// fields. Every other service is reported as VBECSWebservice and is cast to
			// IDataTransmissionControl and IAlertable, so it must implement both.
			if (service is VistALinkService)
			{
				return new List<IEvent>
				{
					new ServiceCreatedEvent(service.Id, InterfacingTypeEnum.VistaWebService, DateTimeOffset.UtcNow,
						service.DisplayName, service.WindowsServiceName, service.EndPoint)
				};
			}

			return new List<IEvent>
			{
				new ServiceCreatedEvent(service.Id, InterfacingTypeEnum.VBECSWebservice, DateTimeOffset.UtcNow,
					service.DisplayName, service.WindowsServiceName, service.EndPoint,
					ackTimeout: ((IDataTransmissionControl)service).AckTimeout,
					retransmitAttempts: ((IDataTransmissionControl)service).RetransmitAttempts,
					alertsEmail: ((IAlertable)service).AlertsEmail)
			};
		}
	}
}
