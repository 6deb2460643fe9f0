/*
 * Loads rows through the migration service and reads them back through the divisions, users and
 * national facility services that use them. Division builds an AdminDivisionDto that is either
 * defined, with full VBECS fields and no parent, or bare with only the parent it maps to; the
 * division test shows the service refuses one that is both. Other refusals checked are a duplicate
 * time zone, principal and VistA division inserts, and a caller holding only the user role. All
 * calls go through administrator adapters unless the test passes a role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.Divisions;
using VBECS.Common2.Dto.User;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using VBECS.Common2.ServiceContract.Migration;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// Loading a new VBECS database from an old one through the migration service, read back through the services that use the rows
	/// </summary>
	public class MigrationServiceTests
	{
		private static readonly Guid MidwestFacility = Guid.Parse("5c2e4b8a-1d3f-4a6b-9c7d-8e0f1a2b3c01");
		private readonly IServiceAdapter<IMigrationService> _migration = Administration.Service<IMigrationService>();

		private static string NewCode()
		{
			return new Random().Next(10000, 99999).ToString();
		}

		private static AdminDivisionDto Division(Guid id, string code, Guid? mappedTo, bool defined)
		{
			// The lock timeout here is 10, which the division test reads back.
			var fields = defined ? new VbecsDivisionFields("Division " + code, true, MidwestFacility, 7, 10, null, false, null, true, 'C', 5, 15, null, null) : null;
			return new AdminDivisionDto(code, "Division " + code, new AdminDivisionAtributes(id, mappedTo, fields));
		}

		[Fact]
		public void TimeZonesRolesAndFacilitiesAreInsertedAndDuplicatesRefused()
		{
			// Deleting first lets reruns insert the same zone and role ids again.
			Database.Scalar("DELETE FROM dbo.TimeZone WHERE TimeZoneId IN ('X', 'Y')");
			Database.Scalar("DELETE FROM dbo.UserRole WHERE UserRoleId = 9");
			// A 9 in front of a five-digit code gives a six-digit number that the random division
			// codes never take.
			var facility = new FacilityDto(Guid.NewGuid(), "9" + NewCode(), "Migrated Facility");

			Administration.Result(_migration.Execute(s => s.InsertTimeZones(new[] { new TimeZoneDto('X', "Atlantic", "AST"), new TimeZoneDto('Y', "Samoa", "SST") })));
			// Role id 9 is cast to the enum, so it needs no named member.
			Administration.Result(_migration.Execute(s => s.InsertUserRoles(new List<UserRoleDto> { new UserRoleDto((UserRoleTypeEnum)9, "Migrated Role", 9) })));
			Administration.Result(_migration.Execute(s => s.InsertFacilities(new[] { facility })));

			Assert.Equal(new[] { "Atlantic", "Samoa" }, Administration.Result(Administration.Service<IDivisionsService>().Execute(s => s.GetTimeZones()))
				.Where(zone => zone.Id == 'X' || zone.Id == 'Y').Select(zone => zone.LongName).OrderBy(name => name));
			Assert.Contains(Administration.Result(Administration.Service<IUsersService>().Execute(s => s.GetUsersRoles())), role => role.Name == "Migrated Role");
			Assert.Contains(Administration.Result(Administration.Service<INationalFacilityService>().Execute(s => s.GetNationalFacilities())), f => f.Id == facility.Id && f.Name == "Migrated Facility");
			// Inserting zone X a second time is refused.
			Assert.True(_migration.Execute(s => s.InsertTimeZones(new[] { new TimeZoneDto('X', "Atlantic", "AST") })).Response.HasException);
			// Only the caller's role differs here, so Authorization shows the migration service
			// checks it.
			Assert.Equal(BusinessExceptionEnum.Authorization, Administration.Service<IMigrationService>(UserRoles.user)
				.Execute(s => s.InsertTimeZones(new[] { new TimeZoneDto('Z', "Chamorro", "ChST") })).Response.BusinessException.Type);
		}

		[Fact]
		public void UsersAreInsertedWithTheirRoles()
		{
			var code = NewCode();
			var division = Guid.NewGuid();
			// The division is inserted first so that the user's role below can refer to it.
			Administration.Result(_migration.Execute(s => s.InsertDivisions(new[] { Division(division, code, null, true) })));
			var id = Guid.NewGuid();
			var duz = "7" + code;

			Administration.Result(_migration.Execute(s => s.InsertVbecsUsers(new List<UserEditDto>
			{
				new UserEditDto("MIGRATED,USER " + duz, duz, "M" + code.Substring(1), id, "migrated" + code, "Migrated User", true, null,
					new List<UserDivisionRole> { new UserDivisionRole(UserRoleTypeEnum.LeadTechnologist, division, code, null) }, null)
			})));

			var user = Administration.Result(Administration.Service<IUsersService>().Execute(s => s.GetUserForAdministration(id, null)));
			// Reads back the DUZ, login, active flag, division and role that were inserted.
			Assert.Equal(new object[] { duz, "migrated" + code, true, code, UserRoleTypeEnum.LeadTechnologist },
				new object[] { user.Duz, user.UserNTLoginID, user.IsActive, user.DivisionRoles.Single().DivisionCode, user.DivisionRoles.Single().RoleId });
		}

		[Fact]
		public void DivisionsAreInsertedDefinedOrMappedButNotBoth()
		{
			var parent = Guid.NewGuid();
			var parentCode = NewCode();
			var mapped = Guid.NewGuid();
			var mappedCode = NewCode();

			// The parent and its mapped division are inserted in one call.
			Administration.Result(_migration.Execute(s => s.InsertDivisions(new[] { Division(parent, parentCode, null, true), Division(mapped, mappedCode, parent, false) })));

			var read = Administration.Result(Administration.Service<IDivisionsService>().Execute(s => s.GetDivisionForAdministration(parent, new List<VistaDivisionDto>())));
			Assert.Equal(new object[] { parentCode, 10, mappedCode }, new object[] { read.DivisionCode, read.DivisionAtributes.VbecsDivisionFields.LockInactivityTimeout,
				read.DivisionAtributes.VbecsDivisionFields.MappedDivisions.Single().DivisionCode });
			// This division is defined and also names a parent, so it is refused.
			Assert.True(_migration.Execute(s => s.InsertDivisions(new[] { Division(Guid.NewGuid(), NewCode(), parent, true) })).Response.HasException);
		}

		[Fact]
		public void TheDirectoryPrincipalsAreReadAndTheVistAAndDirectoryInsertsKeepTheirRefusal()
		{
			var principals = Administration.Result(_migration.Execute(s => s.GetUsersPrincipals())).ToList();
			// The directory holds exactly these three logon names; sorting makes the comparison
			// independent of order.
			Assert.Equal(new[] { "bsuper", "jtech", "vbecsadmin" }, principals.Select(p => p.LogonName).OrderBy(name => name));

			// Inserting the very principals just read is still refused, as are the VistA division
			// inserts.
			Assert.True(_migration.Execute(s => s.InsertPrincipals(principals)).Response.HasException);
			Assert.True(_migration.Execute(s => s.InsertVistaDivisions(new[] { new VistaDivisionDto("589", "VA HEARTLAND - WEST") })).Response.HasException);
		}
	}
}
