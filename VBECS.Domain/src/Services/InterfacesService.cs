/*
 * Administers interfaces and services through two paths. Command handlers load a domain aggregate
 * by id from the domain session and call one of its change methods with the command's expected
 * version. Each returns an empty DTO. Queries read models from the repository, map each one to a
 * DTO with AutoMapper and then filter the list. The class also tests whether an endpoint accepts
 * connections and restarts a service's Windows service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AutoMapper;
using Unity;
using VBECS.Common2.Dto.Interfacing;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using VBECS.CQRS.Domain;
using VBECS.Domain.AppServices;
using VBECS.Domain.DomainModels.Interfacing;
using VBECS.Domain.Entities;
using VBECS.Domain.ReadModels.Interfacing;
using VBECS.Domain.RepositoryContracts;

namespace VBECS.Domain.Services
{
	public class InterfacesService : ServiceBase, IInterfacesService
	{
		/// <summary>
		/// Source of the read models used by the query methods and by RestartService.
		/// </summary>
		private readonly IInterfaceRepository _interfaceRepository;
		/// <summary>
		/// Source of the domain aggregates that the command handlers change.
		/// </summary>
		private readonly ISession _domainSession;

		public InterfacesService(IRequestContext requestContext, IUnityContainer container, IInterfaceRepository interfaceRepository,
			ISession domainSession)
			: base(requestContext, container)
		{
			_interfaceRepository = interfaceRepository;
			_domainSession = domainSession;
		}

		#region Domain services

		public DtoUnassigned Handle(ChangeServicePortNumberCommand command)
		{
			// Loads the domain-model Service, not the read model of the same name, and hands both
			// the new port and the expected version to it.
			var service = _domainSession.Get<DomainModels.Interfacing.Service>(command.Id);
			service.AssignNewPortNumber(command.NewPortNumber, command.ExpectedVersion);

			return new DtoUnassigned();
		}

		public DtoUnassigned Handle(ChangeInterfaceActiveStatusCommand command)
		{
			var interfaceInstance = _domainSession.Get<Interface>(command.Id);

			// True calls Activate and false calls Deactivate; both receive the same expected
			// version.
			if (command.NewActiveStatus)
			{
				interfaceInstance.Activate(command.ExpectedVersion);
			}
			else
			{
				interfaceInstance.Deactivate(command.ExpectedVersion);
			}
			return new DtoUnassigned();
		}

		public DtoUnassigned Handle(ChangeInterfacesExternalFacilityCommand command)
		{
			var interfaceInstance = _domainSession.Get<Interface>(command.Id);
			interfaceInstance.AssignNewExternalFacility(command.NewExternalFacility, command.ExpectedVersion);

			return new DtoUnassigned();
		}

		public DtoUnassigned Handle(ChangeInterfaceEndPointCommand command)
		{
			var interfaceInstance = _domainSession.Get<Interface>(command.Id);
			// Converts the DTO endpoint into a domain VbecsEndPoint using its port and address; a
			// null NewEndPoint throws before the aggregate is called.
			interfaceInstance.AssignNewExternalEndPoint(new VbecsEndPoint(command.NewEndPoint.PortNumber, command.NewEndPoint.Address), command.ExpectedVersion);

			return new DtoUnassigned();
		}

		public DtoUnassigned Handle(ChangeVistaBrokerEndPointCommand command)
		{
			var interfaceInstance = _domainSession.Get<Interface>(command.Id);
			interfaceInstance.AssignNewVistaBrokerEndPoint(new VbecsEndPoint(command.NewVistaBrokerEndPoint.PortNumber, command.NewVistaBrokerEndPoint.Address), command.ExpectedVersion);

			return new DtoUnassigned();
		}

		public DtoUnassigned Handle(ChangeServiceAlertsEmailCommand command)
		{
			var service = _domainSession.Get<DomainModels.Interfacing.Service>(command.Id);
			service.AssignNewAlertsEmail(command.NewAlertsEmail, command.ExpectedVersion);

			return new DtoUnassigned();
		}

		public DtoUnassigned Handle(ChangeServiceDTCCommand command)
		{
			var service = _domainSession.Get<DomainModels.Interfacing.Service>(command.Id);
			service.AssignNewDataTransmissionControls(command.NewAckTimeout, command.NewRetransmitAttempts, command.ExpectedVersion);

			return new DtoUnassigned();
		}
		#endregion

		#region Queries

		public IEnumerable<ServiceAdminDto> GetServices(ServiceRequestDto requestDto)
		{
			// Every service is mapped before filtering. A null request returns all of them.
			// Otherwise only the first non-null criterion, in the order Id, Name, Type, decides.
			// For example, a request with both Id and Name compares Id only. A request with all
			// three null matches nothing.
			return _interfaceRepository.GetServices().Select(Mapper.Map<ReadModels.Interfacing.Service, ServiceAdminDto>).Where(
				x =>
				{
					if (requestDto == null)
					{
						return true;
					}

					if (requestDto.Id != null)
					{
						return x.Id == requestDto.Id;
					}

					if (requestDto.Name != null)
					{
						return x.Name == requestDto.Name;
					}

					if (requestDto.Type != null)
					{
						return x.Type == requestDto.Type;
					}

					// Not enough criteria
					return false;
				}).ToList();
		}

		public IEnumerable<InterfaceAdminDto> GetInterfaces(InterfaceRequestDto requestDto)
		{
			// Uses the same precedence as GetServices: a null request returns everything, and
			// otherwise the first non-null of Id, Name or Type decides.
			return _interfaceRepository.GetInterfaces().Select(Mapper.Map<InterfaceAdmin, InterfaceAdminDto>).Where(
				x =>
				{
					if (requestDto == null)
					{
						return true;
					}

					if (requestDto.Id != null)
					{
						return x.Id == requestDto.Id;
					}

					if (requestDto.Name != null)
					{
						return x.Name == requestDto.Name;
					}

					if (requestDto.Type != null)
					{
						// Type is matched by which attributes property of the DTO is populated,
						// not by a type field. If Type is set but neither case matches, the item
						// falls through to false.
						if ((requestDto.Type == InterfacingTypeEnum.ExternalHl7 && x.ExternalHl7Attributes != null) ||
							 (requestDto.Type == InterfacingTypeEnum.ExternalVistALink && x.ExternalVistALinkAttributes != null))
						{
							return true;
						}
					}

					// Not enough criteria
					return false;
				}).ToList();
		}

		public DtoGeneric<bool> TestEndPointConnection(VbecsEndPointDto requestDto)
		{
			// The endpoint is built before the try, so a null request throws instead of returning
			// false.
			var newEndpoint = new VbecsEndPoint(requestDto.PortNumber, requestDto.Address);

			try
			{
				// Any exception from the connection test is reported as false.
				newEndpoint.TestConnection();
			}
			catch (Exception)
			{
				return new DtoGeneric<bool>(false);
			}
			return new DtoGeneric<bool>(true);
		}

		#region Restart Service

		public DtoGeneric<bool> RestartService(Guid serviceId)
		{
			var services = _interfaceRepository.GetServices();
			// SingleOrDefault throws if two services share the id, and that happens outside any
			// try. An unknown id yields null, so the method returns false without touching service
			// control.
			var service = services?.SingleOrDefault(s => s.Id == serviceId);
			var windowsServiceName = service?.WindowsServiceName;

			// The && short-circuits, so restart_service is called only when a Windows service name
			// was found.
			return new DtoGeneric<bool>(windowsServiceName != null && restart_service(windowsServiceName));
		}

		private static bool restart_service(string windowsServiceName)
		{
			using (var serviceController = new System.ServiceProcess.ServiceController(windowsServiceName))
			{
				try
				{
					// Running, paused and pending states stop the service, then start it. Each
					// wait lasts up to 10 seconds. A wait that times out throws and is caught
					// below, which returns false. If the stop does not reach Stopped, the start is
					// never tried.
					switch (serviceController.Status)
					{
						case System.ServiceProcess.ServiceControllerStatus.StartPending:
						case System.ServiceProcess.ServiceControllerStatus.StopPending:
						case System.ServiceProcess.ServiceControllerStatus.Running:
						case System.ServiceProcess.ServiceControllerStatus.ContinuePending:
						case System.ServiceProcess.ServiceControllerStatus.PausePending:
						case System.ServiceProcess.ServiceControllerStatus.Paused:
							{
								serviceController.Stop();
								serviceController.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 10));
								if (serviceController.Status != System.ServiceProcess.ServiceControllerStatus.Stopped) return false;
								serviceController.Start();
								serviceController.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, new TimeSpan(0, 0, 10));
								return serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Running;
							}
						// An already stopped service is only started and given 10 seconds to reach
						// Running.
						case System.ServiceProcess.ServiceControllerStatus.Stopped:
							{
								serviceController.Start();
								serviceController.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, new TimeSpan(0, 0, 10));
								return serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Running;
							}
						// Any other status returns false without acting.
						default:
							return false;
					}
				}
				catch (Exception)
				{
					// No big deal if the instruction to restart a service fails
					Debug.Print("restart failed");
					// Any failure, such as an unknown service name or insufficient rights, results
					// in false.
					return false;
				}
			}
		}

		#endregion

		#endregion
	}
}
