/*
 * Exercises the users service through an IServiceAdapter. Helpers define divisions and users with
 * random DUZs, read a user's edit record, and wrap each change in the user's current RowVersion.
 * The tests cover definition and redefinition, the initials rules, stale row versions,
 * per-division roles, the last-administrator guard, sync with VistA and the directory, login
 * remapping, record locks and the administration listings. Administration.Result yields a
 * response's value, while Message reads the business exception of a refused one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Common2.Dto.Divisions;
using VBECS.Common2.Dto.User;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// The VBECS users of the administrator client, through the service adapter and the in-process dispatcher
	/// </summary>
	public class UsersServiceTests
	{
		/// <summary>
		/// xUnit builds a new class instance for every test, so each test gets its own adapter.
		/// </summary>
		private readonly IServiceAdapter<IUsersService> _users = Administration.Service<IUsersService>();

		/// <summary>
		/// Returns a number from 10000 to 999998 as text, so 5 or 6 digits. It is used as a DUZ and
		/// inside logins.
		/// </summary>
		private static string NewId()
		{
			return new Random().Next(10000, 999999).ToString();
		}

		/// <summary>
		/// A VBECS division, as the divisions service defines it; returns its id and code
		/// </summary>
		private static (Guid Id, string Code) NewDivision()
		{
			// The code is the id without its first digit, so 4 or 5 characters; for example,
			// "123456" gives "23456".
			var division = (Id: Guid.NewGuid(), Code: NewId().Substring(1));
			Administration.Result(Administration.Service<IDivisionsService>().Execute(s => s.Handle(new DefineDivisionCommand(division.Id, division.Code,
				"Division " + division.Code, Guid.Parse("5c2e4b8a-1d3f-4a6b-9c7d-8e0f1a2b3c01"), 7, 'C', true, 10, null, true, null))));
			return division;
		}

		private static VistaUserDto VistaUser(string duz, params string[] divisionCodes)
		{
			// The VistA name is "VISTA,USER " plus the DUZ, which later asserts rebuild and
			// compare.
			return new VistaUserDto(duz, "VISTA,USER " + duz, null, divisionCodes);
		}

		private static PrincipalDto WindowsUser(string logon)
		{
			// The display name is "Windows " plus the logon; the first test expects exactly that
			// as user.Name.
			return new PrincipalDto("Windows " + logon, new[] { UserRoles.VbecsUser }, logon, logon, "Windows", logon + "@example.org", null);
		}

		private IDtoResponseEnvelop<DtoUnassigned> Define(Guid id, string duz, string logon, string initials)
		{
			// Returns the raw envelope, so callers can either unwrap it with Administration.Result
			// or inspect a refusal with Message.
			return _users.Execute(s => s.Handle(new DefineVbecsUserCommand(id, null, VistaUser(duz), WindowsUser(logon), initials, logon + "@example.org")));
		}

		/// <summary>
		/// Default initials are the first five hex characters of a new Guid, upper-cased, which
		/// keeps them within the 2-to-5 rule and distinct between users.
		/// </summary>
		private Guid NewUser(string initials = null)
		{
			var id = Guid.NewGuid();
			var duz = NewId();
			Administration.Result(Define(id, duz, "login" + duz, initials ?? Guid.NewGuid().ToString("N").Substring(0, 5).ToUpper()));
			return id;
		}

		private UserEditDto Get(Guid id)
		{
			// Reads the record again on every call; tests call Get after each change instead of
			// reusing an older copy.
			return Administration.Result(_users.Execute(s => s.GetUserForAdministration(id, null)));
		}

		/// <summary>
		/// Fetches the current RowVersion just before sending the command, so the change passes the
		/// version check unless another write comes in between.
		/// </summary>
		private IDtoResponseEnvelop<DtoUnassigned> Change(Guid id, Func<IUsersService, byte[], DtoUnassigned> command)
		{
			var version = Get(id).RowVersion;
			return _users.Execute(s => command(s, version));
		}

		/// <summary>
		/// Sends one role change for one division. The original argument is the role the caller
		/// believes the user holds now, and None means a first grant. A stale original is refused,
		/// as the "Refresh" assert in RolesAreGrantedChangedAndRemovedPerDivision shows.
		/// </summary>
		private IDtoResponseEnvelop<DtoUnassigned> GiveRole(Guid id, (Guid Id, string Code) division, UserRoleTypeEnum role, UserRoleTypeEnum original = UserRoleTypeEnum.None)
		{
			return Change(id, (s, version) => s.Handle(new ChangeUserDivisionalAccessCommand(id, version,
				new List<VBECS.Common2.Dto.User.UserDivisionRoleChange> { new VBECS.Common2.Dto.User.UserDivisionRoleChange(role, division.Id, division.Code, original) })));
		}

		/// <summary>
		/// Asserts that the call failed, then joins the business exception's message with its inner
		/// message, if any, so Contains checks can match text from either.
		/// </summary>
		private static string Message(IDtoResponseEnvelop<DtoUnassigned> response)
		{
			Assert.True(response.Response.HasException);
			return response.Response.BusinessException.Message + " " + response.Response.BusinessException.InnerException?.Message;
		}

		[Fact]
		public void ADefinedUserHasTheVistAUserAndTheWindowsLoginAndIsFoundByItsLogon()
		{
			var id = Guid.NewGuid();
			var duz = NewId();

			// Initials are "AB" plus three digits of the DUZ; for example, DUZ "482910" gives
			// "AB291".
			Administration.Result(Define(id, duz, "login" + duz, "AB" + duz.Substring(2, 3)));

			var user = Get(id);
			Assert.Equal(new object[] { "VISTA,USER " + duz, duz, "AB" + duz.Substring(2, 3), "login" + duz, "Windows login" + duz, true, "login" + duz + "@example.org" },
				new object[] { user.VistAUserName, user.Duz, user.Initials, user.UserNTLoginID, user.Name, user.IsActive, user.Email });
			// The lookup uses upper case while the stored logon is lower case, so the search is
			// expected to ignore case.
			Assert.Equal(id, Administration.Result(_users.Execute(s => s.FindGuidUserByLogonId("LOGIN" + duz))).Value);
		}

		[Fact]
		public void AnUndefinedUserIsDefinedAgainWithoutItsOldRoles()
		{
			var division = NewDivision();
			var admin = NewUser();
			// Gives the division an administrator before another user gets a role there; unlike
			// the other calls, its result is not checked.
			GiveRole(admin, division, UserRoleTypeEnum.Administrator);
			var id = NewUser();
			Administration.Result(GiveRole(id, division, UserRoleTypeEnum.Technologist));
			// Kept from before the undefine, so the redefinition reuses the same DUZ and logon.
			var user = Get(id);
			Administration.Result(Change(id, (s, version) => s.Handle(new UndefineUserCommand(id, version))));
			Assert.False(Get(id).IsActive);

			// Uses the same id, DUZ and logon with new initials ("RE" plus three DUZ digits). The
			// asserts then expect the user to be active with no division roles.
			Administration.Result(_users.Execute(s => s.Handle(new DefineVbecsUserCommand(id, null, VistaUser(user.Duz), WindowsUser(user.UserNTLoginID), "RE" + user.Duz.Substring(2, 3), null))));

			Assert.True(Get(id).IsActive);
			Assert.Equal("RE" + user.Duz.Substring(2, 3), Get(id).Initials);
			Assert.Empty(Get(id).DivisionRoles);
		}

		[Fact]
		public void InitialsAreTwoToFiveCharactersAndTakenByOneUserOnly()
		{
			var first = NewUser();
			var second = NewUser();

			// One character is below the allowed length.
			Assert.Contains("between 2 and 5", Message(Change(second, (s, version) => s.Handle(new AssignNewUserInitialsCommand(second, version, "X")))));
			// The first user's initials, read live, may not be taken by the second user through a
			// change or by a new definition.
			Assert.Contains("already taken", Message(Change(second, (s, version) => s.Handle(new AssignNewUserInitialsCommand(second, version, Get(first).Initials)))));
			Assert.Contains("already taken", Message(Define(Guid.NewGuid(), NewId(), "login" + NewId(), Get(first).Initials)));

			// "Z" plus four hex characters makes five, which is within the limit and distinct from
			// the generated initials.
			Administration.Result(Change(second, (s, version) => s.Handle(new AssignNewUserInitialsCommand(second, version, "Z" + Guid.NewGuid().ToString("N").Substring(0, 4).ToUpper()))));
			Assert.StartsWith("Z", Get(second).Initials);
		}

		[Fact]
		public void AChangeCarryingAnOldRowVersionIsRefused()
		{
			var id = NewUser();
			// Read once and used for two commands: the first succeeds and changes the stored
			// version, so the second carries a stale one.
			var version = Get(id).RowVersion;
			var first = "F" + Guid.NewGuid().ToString("N").Substring(0, 4).ToUpper();
			Administration.Result(_users.Execute(s => s.Handle(new AssignNewUserInitialsCommand(id, version, first))));

			Assert.Contains("changed by another user", Message(_users.Execute(s => s.Handle(new AssignNewUserInitialsCommand(id, version, "S" + first.Substring(1))))));
			// The refused change leaves the initials set by the first command.
			Assert.Equal(first, Get(id).Initials);
		}

		[Fact]
		public void RolesAreGrantedChangedAndRemovedPerDivision()
		{
			var north = NewDivision();
			var south = NewDivision();
			var id = NewUser();

			Administration.Result(GiveRole(id, north, UserRoleTypeEnum.Technologist));
			Administration.Result(GiveRole(id, south, UserRoleTypeEnum.Administrator));
			// Moving north from Technologist to LeadTechnologist names the current role as the
			// original.
			Administration.Result(GiveRole(id, north, UserRoleTypeEnum.LeadTechnologist, UserRoleTypeEnum.Technologist));
			// This still claims Technologist as the current role after it became LeadTechnologist,
			// so the stale original is refused with a message asking for a refresh.
			Assert.Contains("Refresh", Message(GiveRole(id, north, UserRoleTypeEnum.None, UserRoleTypeEnum.Technologist)));

			var roles = Get(id).DivisionRoles.ToDictionary(role => role.DivisionCode, role => role.RoleId);
			// Granting Administrator in south reads back as AdministratorSupervisor, so the stored
			// role differs from the requested value.
			Assert.Equal(new Dictionary<string, UserRoleTypeEnum> { { north.Code, UserRoleTypeEnum.LeadTechnologist }, { south.Code, UserRoleTypeEnum.AdministratorSupervisor } }, roles);
		}

		[Fact]
		public void TheLastAdministratorOfADivisionIsNotUndefinedUnlessForced()
		{
			var division = NewDivision();
			var admin = NewUser();
			Administration.Result(GiveRole(admin, division, UserRoleTypeEnum.Administrator));
			var tech = NewUser();
			Administration.Result(GiveRole(tech, division, UserRoleTypeEnum.Technologist));

			// While admin is the division's only administrator, neither undefining admin nor
			// demoting it to Technologist is allowed.
			Assert.Contains("only Level 6", Message(Change(admin, (s, version) => s.Handle(new UndefineUserCommand(admin, version)))));
			Assert.Contains("only Level 6", Message(GiveRole(admin, division, UserRoleTypeEnum.Technologist, UserRoleTypeEnum.Administrator)));
			Assert.True(Get(admin).IsActive);

			// UndefineUsers takes user ids alone, with no row version.
			Administration.Result(_users.Execute(s => s.UndefineUsers(new[] { tech })));
			Assert.False(Get(tech).IsActive);
			// UndefineInvalidUserCommand undefines the last administrator that UndefineUserCommand
			// refused above.
			Administration.Result(Change(admin, (s, version) => s.Handle(new UndefineInvalidUserCommand(admin, version))));
			Assert.False(Get(admin).IsActive);
		}

		[Fact]
		public void AUserIsSyncedWithVistAAndTheDirectory()
		{
			var kept = NewDivision();
			var gone = NewDivision();
			var admin = NewUser();
			// The admin user gives both divisions an administrator before the user under test gets
			// roles in them.
			Administration.Result(GiveRole(admin, kept, UserRoleTypeEnum.Administrator));
			Administration.Result(GiveRole(admin, gone, UserRoleTypeEnum.Administrator));
			var id = NewUser();
			Administration.Result(GiveRole(id, kept, UserRoleTypeEnum.Technologist));
			Administration.Result(GiveRole(id, gone, UserRoleTypeEnum.Technologist));
			var duz = Get(id).Duz;

			// A DUZ with "1" put in front no longer matches the stored one, so the sync is
			// refused.
			Assert.Contains("DUZs don't match", Message(Change(id, (s, version) => s.Handle(new SyncUserWithVistADataCommand(id, version, "1" + duz, "RENAMED,USER", new Dictionary<string, Guid?>())))));
			// The division map keeps only kept. The role in gone is dropped and reported as a
			// single business warning naming gone's code, while the call still succeeds.
			var response = Change(id, (s, version) => s.Handle(new SyncUserWithVistADataCommand(id, version, duz, "RENAMED,USER " + duz, new Dictionary<string, Guid?> { { kept.Code, kept.Id } })));
			Administration.Result(response);
			Assert.Contains(gone.Code, response.Response.BusinessWarnings.Single().Message);
			// The directory sync changes the email and display name, and the next command changes
			// only the VistA name. The final read expects all three changes plus the one remaining
			// role.
			Administration.Result(Change(id, (s, version) => s.Handle(new SyncWithAdRecordCommand(id, version, "new" + duz + "@example.org", "Directory Name " + duz))));
			Administration.Result(Change(id, (s, version) => s.Handle(new SyncVistAUserNameCommand(id, version, "VISTA,AGAIN " + duz))));

			var user = Get(id);
			Assert.Equal(new object[] { "VISTA,AGAIN " + duz, "Directory Name " + duz, "new" + duz + "@example.org", kept.Code },
				new object[] { user.VistAUserName, user.Name, user.Email, user.DivisionRoles.Single().DivisionCode });
		}

		[Fact]
		public void AUserIsMappedToANewLoginWithItsRoles()
		{
			var division = NewDivision();
			var id = NewUser();
			Administration.Result(GiveRole(id, division, UserRoleTypeEnum.Technologist));
			var user = Get(id);
			var newLogin = "mapped" + NewId();

			// Mapping to a login with no record deactivates the old user. The user is then found
			// under the new login carrying the same DUZ, VistA name and initials, the given name,
			// and the role.
			Administration.Result(Change(id, (s, version) => s.Handle(new AssingUserWindowsMappingCommand(id, version, newLogin, "Mapped Name", "mapped@example.org"))));

			Assert.False(Get(id).IsActive);
			// FindGuidUserByLogonId wraps a nullable Guid in Value, hence Value.Value.
			var mapped = Get(Administration.Result(_users.Execute(s => s.FindGuidUserByLogonId(newLogin))).Value.Value);
			Assert.Equal(new object[] { user.Duz, user.VistAUserName, user.Initials, "Mapped Name", division.Code, UserRoleTypeEnum.Technologist },
				new object[] { mapped.Duz, mapped.VistAUserName, mapped.Initials, mapped.Name, mapped.DivisionRoles.Single().DivisionCode, mapped.DivisionRoles.Single().RoleId });
		}

		[Fact]
		public void AUserMappedToALoginWithARecordTakesThatRecordOverWithoutItsRoles()
		{
			var division = NewDivision();
			var id = NewUser();
			var user = Get(id);
			var other = NewUser();
			Administration.Result(GiveRole(other, division, UserRoleTypeEnum.Technologist));
			var otherLogin = Get(other).UserNTLoginID;

			// Here the target login already belongs to other. Afterwards other is active with id's
			// DUZ, VistA name and initials and the given name, but with no roles.
			Administration.Result(Change(id, (s, version) => s.Handle(new AssingUserWindowsMappingCommand(id, version, otherLogin, "Mapped Name", null))));

			Assert.False(Get(id).IsActive);
			var mapped = Get(other);
			Assert.Equal(new object[] { true, user.Duz, user.VistAUserName, user.Initials, "Mapped Name" },
				new object[] { mapped.IsActive, mapped.Duz, mapped.VistAUserName, mapped.Initials, mapped.Name });
			Assert.Empty(mapped.DivisionRoles);
		}

		[Fact]
		public void ALockedUserRecordIsNotChanged()
		{
			var division = NewDivision();
			var id = NewUser();
			var holder = Get(NewUser());
			// Writes a lock row on id straight to the database, held by holder's logon with a
			// 5-minute inactivity timeout; gen_random_uuid supplies a fresh session id.
			Database.Scalar("INSERT INTO dbo.VbecsLock (LockedRecordGuid, LockedFormId, SessionGuid, LockInactivityTimeoutMin, LastUpdateUser) VALUES (@p0, 1, gen_random_uuid(), 5, @p1)", id, holder.UserNTLoginID);

			// The grant is refused with a message naming the holder by display name, and no role
			// is stored.
			Assert.Contains("Record already locked by " + holder.Name, Message(GiveRole(id, division, UserRoleTypeEnum.Technologist)));
			Assert.Empty(Get(id).DivisionRoles);
		}

		[Fact]
		public void UsersForAdministrationMergeVistAUsersAndTheRolesAndDirectoryAreListed()
		{
			var id = NewUser();
			var duz = Get(id).Duz;
			var undefinedDuz = NewId();

			// One DUZ belongs to a VBECS user and the other doesn't; in the merged list only the
			// defined one carries UserAttributes.
			var users = Administration.Result(_users.Execute(s => s.GetUsersForAdministration(new List<VistaUserDto> { VistaUser(duz), VistaUser(undefinedDuz) }, null))).ToList();

			Assert.Equal("VISTA,USER " + duz, users.Single(user => user.Duz == duz).VistAUserName);
			Assert.Equal(id, users.Single(user => user.Duz == duz).UserAttributes.Id);
			Assert.Null(users.Single(user => user.Duz == undefinedDuz).UserAttributes);
			// Only the first two entries of the role list are checked.
			Assert.Equal(new[] { "-- None --", "Technologist" }, Administration.Result(_users.Execute(s => s.GetUsersRoles())).Take(2).Select(role => role.Name));
			// Filtering by the administrator role leaves one principal, while null lists all three
			// seeded principals; vbecsadmin holds two roles.
			Assert.Equal(new[] { "vbecsadmin" }, Administration.Result(_users.Execute(s => s.GetVbecsUsersPrincipals(UserRoles.VbecsAdministrator))).Select(p => p.LogonName));
			var everyone = Administration.Result(_users.Execute(s => s.GetVbecsUsersPrincipals(null))).ToList();
			Assert.Equal(new[] { "bsuper", "jtech", "vbecsadmin" }, everyone.Select(p => p.LogonName).OrderBy(name => name));
			Assert.Equal(2, everyone.Single(p => p.LogonName == "vbecsadmin").Roles.Length);
		}
	}
}
