/*
 * Exercises the divisions service of the administrator client end to end. Calls go through an
 * adapter from Administration.Service, and Administration.Result rethrows any business exception
 * in the answer. Every change command must carry the division's version: Change reads the current
 * version just before sending, while the rules test keeps an old one to show that a stale version
 * is refused. Divisions get random five-digit codes, and results are checked both through the
 * service and with SQL on the tables behind it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.Divisions;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using VBECS.Shared.Contracts;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// The divisions of the administrator client, through the service adapter and the in-process dispatcher
	/// </summary>
	public class DivisionsServiceTests
	{
		/// <summary>
		/// Facility ids that the defined divisions point to; the Lakes id is later checked by its
		/// name in dbo.LocalSupplier.
		/// </summary>
		private static readonly Guid MidwestFacility = Guid.Parse("5c2e4b8a-1d3f-4a6b-9c7d-8e0f1a2b3c01");
		private static readonly Guid LakesFacility = Guid.Parse("5c2e4b8a-1d3f-4a6b-9c7d-8e0f1a2b3c02");
		/// <summary>
		/// No roles are given, so the adapter's caller is an administrator.
		/// </summary>
		private readonly IServiceAdapter<IDivisionsService> _divisions = Administration.Service<IDivisionsService>();

		private static string NewCode()
		{
			return new Random().Next(10000, 99999).ToString();
		}

		private Guid Define(string code, string printer = Database.ReportPrinter)
		{
			var id = Guid.NewGuid();
			// The first test reads these arguments back as accession area 7, time zone C and lock
			// timeout 10, together with the given report printer.
			Administration.Result(_divisions.Execute(s => s.Handle(new DefineDivisionCommand(id, code, "Division " + code, MidwestFacility, 7, 'C', true, 10, printer, true, null))));
			return id;
		}

		private AdminDivisionDto Get(Guid id)
		{
			// An empty VistA division list is passed, so only VBECS data fills the answer.
			return Administration.Result(_divisions.Execute(s => s.GetDivisionForAdministration(id, new List<VistaDivisionDto>())));
		}

		private byte[] Version(Guid id)
		{
			return Get(id).DivisionAtributes.Version;
		}

		/// <summary>
		/// Sends a command with the division's version, as the client read it
		/// </summary>
		private IDtoResponseEnvelop<DtoUnassigned> Change(Guid id, Func<IDivisionsService, byte[], DtoUnassigned> command)
		{
			// The version is read just before the command, so in a chain of changes each one
			// carries the version the previous change left.
			var version = Version(id);
			return _divisions.Execute(s => command(s, version));
		}

		[Fact]
		public void ADefinedDivisionTakesEachSettingAndIsListedWithItsMappedDivisions()
		{
			var code = NewCode();
			var id = Define(code);
			var fields = Get(id).DivisionAtributes.VbecsDivisionFields;
			// The object arrays compare element by element, so one assertion covers every setting.
			Assert.Equal(new object[] { true, MidwestFacility, 7, 10, Database.ReportPrinter, true, 'C' },
				new object[] { fields.IsFullService, fields.NationalFacilityId, fields.AccessionAreaId, fields.LockInactivityTimeout, fields.ReportPrinter, fields.ObserveDst, fields.TimeZoneId });

			// Each step goes through Change and fetches a new version, because each successful
			// command moves the version on.
			Administration.Result(Change(id, (s, version) => s.Handle(new AssignNewDivisionFacilityCommand(id, LakesFacility, version))));
			Administration.Result(Change(id, (s, version) => s.Handle(new AssignDivisionServiceTypeCommand(id, false, version))));
			Administration.Result(Change(id, (s, version) => s.Handle(new AssignNewLockTimeoutCommand(id, 15, version))));
			Administration.Result(Change(id, (s, version) => s.Handle(new AssignTimeSettingsCommand(id, false, 'E', version))));
			Administration.Result(Change(id, (s, version) => s.Handle(new AssignAccessionAreaCommand(id, 9, version))));
			// A null printer clears the setting; the second assertion expects ReportPrinter to be
			// null.
			Administration.Result(Change(id, (s, version) => s.Handle(new AssignReportPrinterCommand(id, null, version))));
			Administration.Result(Change(id, (s, version) => s.Handle(new ChangeLabelPrinterEndPointCommand(id, new VbecsEndPointDto(9100, "10.0.0.5", VbecsEndPointAddressTypeEnum.IpAddress), version))));
			Administration.Result(Change(id, (s, version) => s.Handle(new SyncDivisionWithVistADataCommand(id, version, "Renamed " + code))));
			var mapped = Guid.NewGuid();
			var mappedCode = NewCode();
			Administration.Result(Change(id, (s, version) => s.Handle(new AssignOrdersMappingCommand(id, new List<MappedDivision> { new MappedDivision(mapped, mappedCode, "Clinic", id) }, new List<Guid>(), version))));

			fields = Get(id).DivisionAtributes.VbecsDivisionFields;
			// Besides the assigned values, this expects the label printer to be marked in use
			// after its end point is set.
			Assert.Equal(new object[] { false, LakesFacility, 9, 15, null, false, 'E', true, 9100, "10.0.0.5", "Renamed " + code },
				new object[] { fields.IsFullService, fields.NationalFacilityId, fields.AccessionAreaId, fields.LockInactivityTimeout, fields.ReportPrinter, fields.ObserveDst, fields.TimeZoneId,
					fields.LabelPrinterUseIndicator, fields.LabelPrinterEndPoint.PortNumber, fields.LabelPrinterEndPoint.Address, fields.VistADivisionNameOffline });
			Assert.Equal(mappedCode, fields.MappedDivisions.Single().DivisionCode);
			// Assigning the facility changes the division row's LocalSupplierGuid, so the supplier
			// joined through it is Lakes.
			Assert.Equal("Lakes Community Blood Bank", Database.Scalar("SELECT s.FacilityName FROM dbo.VamcDivision d JOIN dbo.LocalSupplier s USING (LocalSupplierGuid) WHERE d.DivisionGuid = @p0", id));

			var vistaOnlyCode = NewCode();
			// A VistA division that VBECS lacks is still listed, with null attributes.
			var list = Administration.Result(_divisions.Execute(s => s.GetDivisionsForAdmin(new List<VistaDivisionDto> { new VistaDivisionDto(vistaOnlyCode, "Not in VBECS") }))).ToList();
			Assert.Equal(id, list.Single(d => d.DivisionCode == code).DivisionAtributes.Id);
			// A mapped division is listed with MappedTo set to its parent's id.
			Assert.Equal(id, list.Single(d => d.DivisionCode == mappedCode).DivisionAtributes.MappedTo);
			Assert.Null(list.Single(d => d.DivisionCode == vistaOnlyCode).DivisionAtributes);
		}

		[Fact]
		public void UndefiningADivisionUndefinesItsMappedDivisionsAndItsUsersRolesAndItCanBeDefinedAgain()
		{
			var code = NewCode();
			var id = Define(code);
			var mapped = Guid.NewGuid();
			var mappedCode = NewCode();
			Administration.Result(Change(id, (s, version) => s.Handle(new AssignOrdersMappingCommand(id, new List<MappedDivision> { new MappedDivision(mapped, mappedCode, "Clinic", id) }, new List<Guid>(), version))));
			var login = "tech" + code;
			// The user's DUZ is the division code and the initials are T followed by its first
			// three digits, so each run gets unique values.
			Database.Scalar("INSERT INTO dbo.VbecsUser (VbecsUserId, UserName, UserDUZ, UserInitials, VistaUserName) VALUES (@p0, 'Tech', @p1, @p2, @p0)", login, code, "T" + code.Substring(0, 3));
			Database.Scalar("INSERT INTO dbo.VbecsUserDivisionRole (VbecsUserId, DivisionCode, UserRoleId, RecordStatusCode) VALUES (@p0, @p1, 1, 'A')", login, code);
			Assert.Equal("Tech", Get(id).DivisionAtributes.VbecsDivisionFields.DivisionUsers.Single().UserName);

			Administration.Result(Change(id, (s, version) => s.Handle(new UndefineDivisionCommand(id, version))));

			// The comma join picks exactly one row from each table, so "I I I" means the division,
			// its mapped institution and the user's role all became inactive.
			Assert.Equal("I I I", Database.Scalar("SELECT d.RecordStatusCode || ' ' || a.RecordStatusCode || ' ' || r.RecordStatusCode FROM dbo.VamcDivision d, dbo.AssociatedInstitution a, dbo.VbecsUserDivisionRole r "
				+ "WHERE d.DivisionGuid = @p0 AND a.AssociatedInstitutionGuid = @p1 AND r.VbecsUserId = @p2", id, mapped, login));
			Assert.Equal(id, Administration.Result(_divisions.Execute(s => s.FindInactiveDivisionIdByCode(code))).Value);
			Assert.Equal(mapped, Administration.Result(_divisions.Execute(s => s.FindInactiveMappedDivisionIdByCode(mappedCode))).Value);

			// Defining again with the same id and code sets the existing row's status back to A.
			Administration.Result(_divisions.Execute(s => s.Handle(new DefineDivisionCommand(id, code, "Division " + code, MidwestFacility, 7, 'C', true, 10, Database.ReportPrinter, true, null))));
			Assert.Equal("A", Database.Scalar("SELECT RecordStatusCode::text FROM dbo.VamcDivision WHERE DivisionGuid = @p0", id));
		}

		[Fact]
		public void UnmappingADivisionMakesItInactive()
		{
			var id = Define(NewCode());
			var mapped = Guid.NewGuid();
			Administration.Result(Change(id, (s, version) => s.Handle(new AssignOrdersMappingCommand(id, new List<MappedDivision> { new MappedDivision(mapped, NewCode(), "Clinic", id) }, new List<Guid>(), version))));

			// An empty list of divisions to add and the mapped id in the second list unmaps it.
			Administration.Result(Change(id, (s, version) => s.Handle(new AssignOrdersMappingCommand(id, new List<MappedDivision>(), new List<Guid> { mapped }, version))));

			Assert.Equal("I", Database.Scalar("SELECT RecordStatusCode::text FROM dbo.AssociatedInstitution WHERE AssociatedInstitutionGuid = @p0", mapped));
			Assert.Empty(Get(id).DivisionAtributes.VbecsDivisionFields.MappedDivisions);
		}

		[Fact]
		public void TheDivisionRulesRefuseWithABusinessException()
		{
			var code = NewCode();
			var id = Define(code);
			// This version is read before the timeout change below, which succeeds and moves the
			// version on, so this value is stale from then on.
			var staleVersion = Version(id);
			Administration.Result(_divisions.Execute(s => s.Handle(new AssignNewLockTimeoutCommand(id, 12, staleVersion))));

			// Reusing the stale version is refused with a message that the division was changed by
			// another user.
			Assert.Contains("changed by another user", _divisions.Execute(s => s.Handle(new AssignAccessionAreaCommand(id, 3, staleVersion))).Response.BusinessException.Message);
			// A timeout of 20 is refused even with the current version.
			Assert.True(Change(id, (s, version) => s.Handle(new AssignNewLockTimeoutCommand(id, 20, version))).Response.HasException);
			// A new division with a lock timeout of 4 is refused.
			Assert.True(_divisions.Execute(s => s.Handle(new DefineDivisionCommand(Guid.NewGuid(), NewCode(), "Too short", MidwestFacility, 7, 'C', true, 4, null, true, null))).Response.HasException);
			// An active blood unit under the division's code makes a change of service type fail,
			// with a message about final status.
			Database.Scalar("INSERT INTO dbo.BloodUnit VALUES (gen_random_uuid(), 'W1', @p0, 'A')", code);
			Assert.Contains("final status", Change(id, (s, version) => s.Handle(new AssignDivisionServiceTypeCommand(id, false, version))).Response.BusinessException.Message);
			// The timeout is still 12, so none of the refused commands changed the row.
			Assert.Equal(12, Get(id).DivisionAtributes.VbecsDivisionFields.LockInactivityTimeout);
		}

		[Fact]
		public void TheLookupsGiveTheTimeZonesAndTheServersPrinters()
		{
			Assert.Contains(Administration.Result(_divisions.Execute(s => s.GetTimeZones())), z => z.Id == 'E' && z.LongName == "Eastern");
			Assert.Contains(Database.ReportPrinter, Administration.Result(_divisions.Execute(s => s.GetReportPrinters())).Value);
		}

		[Fact]
		public void ACallerWhoIsNotAnAdministratorIsRefused()
		{
			// A caller without a principal and a caller in the user role are both refused with
			// Authorization.
			Assert.Equal(BusinessExceptionEnum.Authorization, Administration.ServiceWithoutPrincipal<IDivisionsService>().Execute(s => s.GetTimeZones()).Response.BusinessException.Type);
			Assert.Equal(BusinessExceptionEnum.Authorization, Administration.Service<IDivisionsService>(UserRoles.user).Execute(s => s.GetTimeZones()).Response.BusinessException.Type);
		}

		[Fact]
		public void ADivisionIsReadWithItsMappedDivisionWhateverTheCaseOfTheParentsCode()
		{
			// The code is four digits plus an upper-case A, for example 1234A, while the mapped
			// row stores 1234a.
			var code = NewCode().Substring(1) + "A";
			var id = Define(code);
			var mappedCode = NewCode();
			Database.Scalar("INSERT INTO dbo.AssociatedInstitution (AssociatedInstitutionGuid, InstitutionDivisionCode, DivisionCode, RecordStatusCode) VALUES (gen_random_uuid(), @p0, @p1, 'A')",
				mappedCode, code.ToLowerInvariant());

			var mapped = Get(id).DivisionAtributes.VbecsDivisionFields.MappedDivisions.Single();
			Assert.Equal(new object[] { mappedCode, id }, new object[] { mapped.DivisionCode, mapped.DivisionAtributes.MappedTo });
		}

		[Fact]
		public void EachServiceContractNamesItsOperationsApart()
		{
			foreach (var contract in new[] { typeof(IDivisionsService), typeof(IUsersService), typeof(IInterfacesService), typeof(IVistAAuthenticationService) })
			{
				// ContractDescription builds one operation per method and refuses two operations
				// with the same name, so equal counts show that every method is an operation with
				// its own name.
				Assert.Equal(contract.GetMethods().Length, System.ServiceModel.Description.ContractDescription.GetContract(contract).Operations.Count);
			}
		}
	}
}
