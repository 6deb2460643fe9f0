/*
 * Drives the administration service for interfaces and services through a service adapter. Each
 * change is checked by reading the interface or service back, or, for the listener, through the
 * settings reader that the HL7 services use. Name lookups feed the current Id and Version into
 * each command, and rejected changes are checked through Message.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using VBECS.Common2.Dto.Interfacing;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using VBECS.Shared.AppServices;
using VBECS.Shared.Contracts;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// The interfaces and listener services of the administrator client, through the service adapter and the in-process
	/// dispatcher; their settings are the ones the HL7 services read
	/// </summary>
	[Collection("Listener")]
	public class InterfacesServiceTests
	{
		private readonly IServiceAdapter<IInterfacesService> _interfaces = Administration.Service<IInterfacesService>();

		private InterfaceAdminDto Interface(string name)
		{
			// Single requires the name to match exactly one interface.
			return Administration.Result(_interfaces.Execute(s => s.GetInterfaces(new InterfaceRequestDto(name)))).Single();
		}

		private ServiceAdminDto Service(string name)
		{
			return Administration.Result(_interfaces.Execute(s => s.GetServices(new ServiceRequestDto(name)))).Single();
		}

		/// <summary>
		/// Reads the interface fresh before each change, so the command carries its current Id and
		/// Version bytes.
		/// </summary>
		private IDtoResponseEnvelop<DtoUnassigned> ChangeInterface(string name, Func<Guid, byte[], IInterfacesService, DtoUnassigned> command)
		{
			var found = Interface(name);
			return _interfaces.Execute(s => command(found.Id, found.Version, s));
		}

		private IDtoResponseEnvelop<DtoUnassigned> ChangeService(string name, Func<Guid, byte[], IInterfacesService, DtoUnassigned> command)
		{
			var found = Service(name);
			return _interfaces.Execute(s => command(found.Id, found.Version, s));
		}

		/// <summary>
		/// Asserts that the response holds a business exception. Returns its message joined to the
		/// inner exception's message, with nothing after the space when there is no inner
		/// exception.
		/// </summary>
		private static string Message(IDtoResponseEnvelop<DtoUnassigned> response)
		{
			Assert.True(response.Response.HasException);
			return response.Response.BusinessException.Message + " " + response.Response.BusinessException.InnerException?.Message;
		}

		[Fact]
		public void InterfacesAndServicesAreListedByIdNameAndType()
		{
			var all = Administration.Result(_interfaces.Execute(s => s.GetInterfaces(null))).ToList();
			var services = Administration.Result(_interfaces.Execute(s => s.GetServices(null))).ToList();

			// GetInterfaces(null) lists every interface in this order, which lets all[1] stand for
			// 'CPRS' below.
			Assert.Equal(new[] { "VistALink", "CPRS", "BCE_COTS", "Auto_Instrument", "Patient_Update", "Patient_Merge" }, all.Select(i => i.Name));
			Assert.Equal("VistALink", Administration.Result(_interfaces.Execute(s => s.GetInterfaces(new InterfaceRequestDto(InterfacingTypeEnum.VistALink)))).Single().Name);
			// Lookup by all[1].Id must return 'CPRS', whose end point port matches the one
			// CprsPort reads from the database.
			Assert.Equal("CPRS", Administration.Result(_interfaces.Execute(s => s.GetInterfaces(new InterfaceRequestDto(all[1].Id)))).Single().Name);
			Assert.Equal(HL7DispatcherTests.CprsPort(), all[1].ExternalHl7Attributes.EndPoint.PortNumber);
			Assert.Equal(new[] { "VistALinkService 3", "Hl7Service 2" }, services.Select(x => x.Name + " " + (int)x.Type));
			Assert.Equal(ApplicationNames.VistALinkService, Administration.Result(_interfaces.Execute(s => s.GetServices(new ServiceRequestDto(InterfacingTypeEnum.VistALinkService)))).Single().Name);
			Assert.Equal(5100, Service(ApplicationNames.Hl7Service).PortNumber);
			var listenerId = Service(ApplicationNames.Hl7Service).Id;
			// RestartService on the listener's own id is expected to return false.
			Assert.False(Administration.Result(_interfaces.Execute(s => s.RestartService(listenerId))).Value);
		}

		[Fact]
		public void AnOptionalInterfaceIsSwitchedOffAndOnAndARequiredOneIsNot()
		{
			Administration.Result(ChangeInterface("BCE_COTS", (id, version, s) => s.Handle(new ChangeInterfaceActiveStatusCommand(id, version, false))));
			Assert.False(Interface("BCE_COTS").IsActive);
			Administration.Result(ChangeInterface("BCE_COTS", (id, version, s) => s.Handle(new ChangeInterfaceActiveStatusCommand(id, version, true))));
			Assert.True(Interface("BCE_COTS").IsActive);

			// Switching off 'CPRS' must fail, and the interface must stay active.
			Message(ChangeInterface("CPRS", (id, version, s) => s.Handle(new ChangeInterfaceActiveStatusCommand(id, version, false))));
			Assert.True(Interface("CPRS").IsActive);
		}

		[Fact]
		public void AnExternalFacilityIdIsUpToTwentyCharactersAndNotVbecs()
		{
			// A three-digit facility is accepted and read back.
			Administration.Result(ChangeInterface("CPRS", (id, version, s) => s.Handle(new ChangeInterfacesExternalFacilityCommand(id, version, "600"))));
			Assert.Equal("600", Interface("CPRS").ExternalHl7Attributes.Facility);

			// Both "VBECS" and a 21-character id are rejected; the last call sets the facility
			// back to "589".
			Message(ChangeInterface("CPRS", (id, version, s) => s.Handle(new ChangeInterfacesExternalFacilityCommand(id, version, "VBECS"))));
			Message(ChangeInterface("CPRS", (id, version, s) => s.Handle(new ChangeInterfacesExternalFacilityCommand(id, version, new string('9', 21)))));
			Administration.Result(ChangeInterface("CPRS", (id, version, s) => s.Handle(new ChangeInterfacesExternalFacilityCommand(id, version, "589"))));
		}

		[Fact]
		public void AnInterfaceEndPointChangesOnlyToOneThatAnswers()
		{
			var cprsPort = HL7DispatcherTests.CprsPort();
			// An open loopback listener makes the end point test pass and lets the change succeed.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			try
			{
				Assert.True(Administration.Result(_interfaces.Execute(s => s.TestEndPointConnection(new VbecsEndPointDto(port, "127.0.0.1", VbecsEndPointAddressTypeEnum.IpAddress)))).Value);
				Administration.Result(ChangeInterface("CPRS", (id, version, s) => s.Handle(new ChangeInterfaceEndPointCommand(id, version, new VbecsEndPointDto(port, "127.0.0.1", VbecsEndPointAddressTypeEnum.IpAddress)))));
				Assert.Equal(port, Interface("CPRS").ExternalHl7Attributes.EndPoint.PortNumber);
				listener.Stop();
				// Binding port 0 and stopping at once yields a port where nothing listens.
				var closed = new TcpListener(IPAddress.Loopback, 0);
				closed.Start();
				var closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
				closed.Stop();

				Assert.False(Administration.Result(_interfaces.Execute(s => s.TestEndPointConnection(new VbecsEndPointDto(closedPort, "127.0.0.1", VbecsEndPointAddressTypeEnum.IpAddress)))).Value);
				// The refused change reports the address and port it tried, and the stored port
				// stays as it was.
				Assert.Contains("Cannot connect to IP 127.0.0.1, port " + closedPort, Message(ChangeInterface("CPRS", (id, version, s) => s.Handle(new ChangeInterfaceEndPointCommand(id, version, new VbecsEndPointDto(closedPort, "127.0.0.1", VbecsEndPointAddressTypeEnum.IpAddress))))));
				Assert.Equal(port, Interface("CPRS").ExternalHl7Attributes.EndPoint.PortNumber);
			}
			finally
			{
				listener.Stop();
				// Restores the original port even when an assert fails.
				HL7DispatcherTests.PointCprsAt(cprsPort);
			}
		}

		[Fact]
		public void TheVistABrokerEndPointChanges()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			try
			{
				// The listener is open only while the change runs; the stored port is read back
				// afterwards.
				Administration.Result(ChangeInterface("VistALink", (id, version, s) => s.Handle(new ChangeVistaBrokerEndPointCommand(id, version, new VbecsEndPointDto(port, "127.0.0.1", VbecsEndPointAddressTypeEnum.IpAddress)))));
			}
			finally
			{
				listener.Stop();
			}
			Assert.Equal(port, Interface("VistALink").ExternalVistALinkAttributes.BrokerEndPoint.PortNumber);
		}

		[Fact]
		public void AListenersPortAlertsAndTransmitControlsAreTheHl7ServicesSettings()
		{
			var busy = new TcpListener(IPAddress.Loopback, 0);
			busy.Start();
			var busyPort = ((IPEndPoint)busy.LocalEndpoint).Port;
			try
			{
				// A port held by another socket is rejected as "currently being used", and so is
				// the VistALink service's port.
				Assert.Contains("currently being used", Message(ChangeService(ApplicationNames.Hl7Service, (id, version, s) => s.Handle(new ChangeServicePortNumberCommand(id, version, busyPort)))));
			}
			finally
			{
				busy.Stop();
			}
			Message(ChangeService(ApplicationNames.Hl7Service, (id, version, s) => s.Handle(new ChangeServicePortNumberCommand(id, version, Service(ApplicationNames.VistALinkService).PortNumber))));

			// Three accepted changes follow: the listener port, the alert mail address and,
			// through ChangeServiceDTCCommand, the timeout 20 and retransmit attempts 5. The
			// settings reads below confirm each of them.
			Administration.Result(ChangeService(ApplicationNames.Hl7Service, (id, version, s) => s.Handle(new ChangeServicePortNumberCommand(id, version, 5110))));
			Administration.Result(ChangeService(ApplicationNames.Hl7Service, (id, version, s) => s.Handle(new ChangeServiceAlertsEmailCommand(id, version, "hl7.alerts@example.org"))));
			Administration.Result(ChangeService(ApplicationNames.Hl7Service, (id, version, s) => s.Handle(new ChangeServiceDTCCommand(id, version, 20, 5))));

			// Reads the values back through the same settings reader and keys that the HL7
			// services use.
			var settings = GlobalContext.Instance().AppSettingsReader;
			Assert.Equal(5110, settings.GetValue<IVbecsEndPoint>(ApplicationNames.Hl7Service, "VBECS_EndPoint").PortNumber);
			Assert.Equal("hl7.alerts@example.org", settings.GetValue<string>(ApplicationNames.Hl7Service, "VBECS_EmailAlertAddress"));
			Assert.Equal(new[] { 20, 5 }, new[] { settings.GetValue<int>(ApplicationNames.Hl7Service, "VBECS_AckTimeout"), settings.GetValue<int>(ApplicationNames.Hl7Service, "VBECS_ReTransmitAttempts") });
			// Resets the values directly in the database: port 5100 on end point row 3, and '10'
			// and '3' for the timeout and the attempts.
			Database.Scalar("UPDATE dbo.VbecsEndPoint SET EndPointPort = 5100 WHERE VbecsEndPointId = 3");
			Database.Scalar("UPDATE dbo.VbecsGlobalConfig SET ParameterValue = CASE ParameterName WHEN 'VBECS_AckTimeout' THEN '10' ELSE '3' END "
				+ "WHERE ParameterName IN ('VBECS_AckTimeout', 'VBECS_ReTransmitAttempts')");
		}
	}
}
