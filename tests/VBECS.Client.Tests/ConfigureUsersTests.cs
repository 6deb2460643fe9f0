/*
 * Runs one end-to-end test of giving a user a role in a division. It writes a copy of VistA.xml
 * with one extra division whose code is random, starts a VistAServer on that file and
 * authenticates an administrator against it to get a token. It then defines a matching division
 * and a user through the services. ConfigureUsersViewModel is built over services bound to that
 * identity, loaded, given a user, a division and the Supervisor role, and asked to change the
 * role. The result is checked twice: in the view model's user row and in the division read back
 * through IDivisionsService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Prism.Events;
using Prism.Logging;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Common2.Dto.Divisions;
using VBECS.Common2.Dto.User;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.ServiceContract;
using VBECS.Module.ConfigureDivisions.Presenters;
using VBECS.Module.ConfigureUsers.ViewModels;
using VBECS.Module.Connect.Presenters;
using VBECS.Shared.Contracts;
using VBECS.Stubs.VistA;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// The Configure Users module's page over the domain services of this process on the VBECS database, signed on to the
	/// VistA stand-in: the role it gives is listed and makes the division's supervisor that the division page looks for
	/// </summary>
	public class ConfigureUsersTests
	{
		[Fact]
		public async Task AUserGivenTheSupervisorRoleInADivisionIsListedWithIt()
		{
			// Next excludes its upper bound, so the code runs from 10000 to 99998. The same code
			// feeds the division name, the VistA user id and the last argument of the user
			// command; for example, 12345 gives 812345 and S2345.
			var code = new Random().Next(10000, 99999).ToString();
			var data = XDocument.Load("VistA.xml");
			// The division goes into the loaded document before it is saved, so the server started
			// below knows the same code that is defined in VBECS further down.
			data.Root.Add(new XElement("Division", new XAttribute("code", code), new XAttribute("name", "DIVISION " + code)));
			var file = Path.GetTempFileName();
			data.Save(file);
			using (var vista = new VistAServer(file))
			{
				// The endpoint reads vista.Port after Start(0) instead of using a fixed number.
				vista.Start(0);
				var endPoint = new VbecsEndPointDto(vista.Port, "127.0.0.1", VbecsEndPointAddressTypeEnum.IpAddress);
				// The token from this authentication goes into the identity used by the view
				// model's services. The Administration.Service calls made without an identity
				// serve only for setup and for the final check.
				var token = Administration.Result(Administration.Service<IVistAAuthenticationService>()
					.Execute(s => s.Authenticate(new AVAuthenticationRequestDto("VBADMIN1", "ADMINPASS1!", false, endPoint)))).Result.Token.Token;
				var identity = new VistAUserIdentityDto("10001", "BANKS,ALICE", new AuthenticationTokenDto(token), endPoint);
				var divisionId = Guid.NewGuid();
				// The division is defined under the random code with a fresh id, so the view
				// model's division list can be searched by divisionId.
				Administration.Result(Administration.Service<IDivisionsService>().Execute(s => s.Handle(new DefineDivisionCommand(divisionId, code, "DIVISION " + code,
					Guid.Parse("5c2e4b8a-1d3f-4a6b-9c7d-8e0f1a2b3c01"), 7, 'C', true, 10, null, true, null))));
				var userId = Guid.NewGuid();
				// Assert.Single further down requires that, after the role change, this user has
				// exactly one division role.
				Administration.Result(Administration.Service<IUsersService>().Execute(s => s.Handle(new DefineVbecsUserCommand(userId, null,
					new VistaUserDto("8" + code, "SUPERVISOR," + code, null, new List<string>()),
					new PrincipalDto("Supervisor, Sam", new[] { UserRoles.VbecsUser }, "sam" + code, "Supervisor", "Sam", null, null), "S" + code.Substring(1), null))));

				// One EventAggregator is shared by the view model, the divisions presenter and the
				// navigation bar, so events published by one reach the others.
				var events = new EventAggregator();
				var viewModel = new ConfigureUsersViewModel(Administration.Service<IUsersService>(identity), Administration.Service<IVistALinkService>(identity),
					new DivisionsPresenter(Administration.Service<IVistALinkService>(identity), Administration.Service<IDivisionsService>(identity),
						Administration.Service<INationalFacilityService>(identity), events),
					new NavigationBarPresenter(events), events, new TextLogger());
				// LoadAsync must finish before the selections, because Users, Divisions and Roles
				// are read from the loaded lists. Single throws if the user, division or role is
				// missing or listed twice.
				await viewModel.LoadAsync();
				viewModel.SelectedUser = viewModel.Users.Single(user => user.Id == userId);
				viewModel.SelectedDivision = viewModel.Divisions.Single(division => division.VbecsId == divisionId);
				viewModel.SelectedRole = viewModel.Roles.Single(role => role.Id == UserRoleTypeEnum.Supervisor);
				await viewModel.ChangeRoleAsync();

				// The user is looked up again after ChangeRoleAsync. Its only division role must
				// name this division and Supervisor.
				var given = Assert.Single(viewModel.Users.Single(user => user.Id == userId).DivisionRoles);
				Assert.Equal(new object[] { divisionId, UserRoleTypeEnum.Supervisor }, new object[] { given.DivisionId, given.RoleId });
				// The division is read back with an empty VistA division list, and its users must
				// include one with the Supervisor role.
				var division = Administration.Result(Administration.Service<IDivisionsService>().Execute(s => s.GetDivisionForAdministration(divisionId, new List<VistaDivisionDto>())));
				Assert.Contains(division.DivisionAtributes.VbecsDivisionFields.DivisionUsers, user => user.RoleType == UserRoleTypeEnum.Supervisor);
			}
			// The temporary file is deleted after the using block has disposed the server.
			File.Delete(file);
		}
	}
}
