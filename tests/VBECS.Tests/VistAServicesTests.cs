/*
 * Runs VistA sign-on and VistALink lookups against a VistAServer loaded from VistA.xml and started
 * on a free port for each test, with an endpoint pointing at it. The tests cover access/verify and
 * token sign-on, refusals, verify code changes, server info, the lookups, token renewal, empty
 * data and a stopped server. In a separate AppDomain they also check the VBECS environment and
 * Windows user authentication. The "VistA" collection keeps these tests from running in parallel
 * with the broker tests, which start the same kind of server.
 */
using System;
using System.IO;
using System.Linq;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Common2.Dto.User;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using VBECS.Shared.Contracts;
using VBECS.Stubs.VistA;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// VistA sign-on and the VistA lookups through the service adapter and the in-process dispatcher, against the VistA
	/// stand-in (stubs/VistA) on 127.0.0.1 with its data file
	/// </summary>
	[Collection("VistA")]
	public class VistAServicesTests : IDisposable
	{
		private readonly VistAServer _vista = new VistAServer("VistA.xml");
		private readonly VbecsEndPointDto _endPoint;
		private readonly IServiceAdapter<IVistAAuthenticationService> _signOn = Administration.Service<IVistAAuthenticationService>();

		public VistAServicesTests()
		{
			// Port 0 lets the server pick a free port, which Port then reports for the endpoint.
			_vista.Start(0);
			_endPoint = new VbecsEndPointDto(_vista.Port, "127.0.0.1", VbecsEndPointAddressTypeEnum.IpAddress);
		}

		public void Dispose()
		{
			// xUnit disposes the instance after each test, which stops that test's server.
			_vista.Dispose();
		}

		private AuthenticationResponceDto SignOn(string access, string verify, bool requestVerifyChange = false)
		{
			return Administration.Result(_signOn.Execute(s => s.Authenticate(new AVAuthenticationRequestDto(access, verify, requestVerifyChange, _endPoint))));
		}

		private IServiceAdapter<IVistALinkService> VistALink(string token)
		{
			// The identity's DUZ and name are fixed to the account that VBADMIN1 signs on as; only
			// the token varies.
			return Administration.Service<IVistALinkService>(new VistAUserIdentityDto("10001", "BANKS,ALICE", new AuthenticationTokenDto(token), _endPoint));
		}

		[Fact]
		public void AUserSignsOnWithCodesAndThenWithTheTokenVistAGave()
		{
			var signedOn = SignOn("vbadmin1", "adminpass1!").Result;
			Assert.Equal(new[] { "10001", "ALICE BANKS" }, new[] { signedOn.Duz, signedOn.Name });

			// A token sign-on hands back a new token that differs from the one it was given.
			var again = Administration.Result(_signOn.Execute(s => s.Authenticate(new TokenAuthenticationRequestDto(signedOn.Token.Token, _endPoint))));
			Assert.Equal("10001", again.Result.Duz);
			Assert.NotEqual(signedOn.Token.Token, again.Result.Token.Token);
			// An unknown token fails as an invalid server response rather than as a wrong
			// access/verify pair.
			Assert.Equal(AuthenticationErrorEnum.ServerResponseInvalid, Administration.Result(_signOn.Execute(s => s.Authenticate(new TokenAuthenticationRequestDto("NOT-A-TOKEN", _endPoint)))).Error.Type);
		}

		[Fact]
		public void WrongCodesAreRefusedWithVistAsMessageEachTime()
		{
			foreach (var verify in new[] { "WRONG1", "WRONG2" })
			{
				// The access code is upper case here and lower case in the first test, and both
				// are expected to work.
				var refused = SignOn("VBADMIN1", verify);
				Assert.Null(refused.Result);
				Assert.Equal(AuthenticationErrorEnum.InvalidAccessVerify, refused.Error.Type);
				Assert.Equal("Not a valid ACCESS CODE/VERIFY CODE pair.", refused.Error.Message);
			}
		}

		[Fact]
		public void AnExpiredVerifyCodeIsChangedBeforeTheUserSignsOn()
		{
			// The expired account's first sign-on asks for a new verify code instead of signing
			// on.
			Assert.Equal(AuthenticationErrorEnum.ChangeVerifyRequested, SignOn("VBEXPIRE1", "OLDPASS1!").Error.Type);

			// This DTO carries the old and new verify codes; reusing the old code as the new one
			// is refused.
			var refused = Administration.Result(_signOn.Execute(s => s.Authenticate(new AVAuthenticationRequestDto2("VBEXPIRE1", "OLDPASS1!", "OLDPASS1!", _endPoint))));
			Assert.Equal("The new VERIFY CODE must be different from the current one.", refused.Error.Message);
			var changed = Administration.Result(_signOn.Execute(s => s.Authenticate(new AVAuthenticationRequestDto2("VBEXPIRE1", "OLDPASS1!", "NEWPASS22!", _endPoint))));
			Assert.Equal("10003", changed.Result.Duz);

			Assert.Equal("10003", SignOn("VBEXPIRE1", "NEWPASS22!").Result.Duz);
			// After the change the old code fails and the new one works. A user whose code hasn't
			// expired is also asked to change it when the request flag is true.
			Assert.Equal(AuthenticationErrorEnum.InvalidAccessVerify, SignOn("VBEXPIRE1", "OLDPASS1!").Error.Type);
			Assert.Equal(AuthenticationErrorEnum.ChangeVerifyRequested, SignOn("VBTECH1", "TECHPASS1!", true).Error.Type);
		}

		[Fact]
		public void TheServerInfoIsVistAsSetupAndIntroText()
		{
			var info = Administration.Result(_signOn.Execute(s => s.GetServerInfo(_endPoint)));

			// These match the root attributes of the data file, as the file written in the
			// empty-lookups test also shows.
			Assert.Equal(new object[] { "VISTA", "ROU", "VAH", 3 }, new object[] { info.ServerName, info.Volume, info.Uci, info.NumberOfAttempts });
			Assert.StartsWith("Test VistA system for VBECS.", info.IntroText);
		}

		[Fact]
		public void TheLookupsGiveVistAsUsersDivisionsAndAccessionAreasAndRenewTheToken()
		{
			var token = SignOn("VBADMIN1", "ADMINPASS1!").Result.Token.Token;
			var vistALink = VistALink(token);

			var users = Administration.Result(vistALink.Execute(s => s.GetUsers())).ToList();
			// Users come back in DUZ order, each with its divisions as codes.
			Assert.Equal(new[] { "10001", "10002", "10003" }, users.Select(user => user.Duz));
			Assert.Equal(new[] { "589", "590" }, users[0].DivisionCodes);
			Assert.Equal(new[] { "589 VA HEARTLAND - WEST", "590 VA HEARTLAND - EAST" }, Administration.Result(vistALink.Execute(s => s.GetDivisions())).Select(d => d.Id + " " + d.Name));
			Assert.Equal(new[] { "1 BLOOD BANK", "2 TRANSFUSION MEDICINE" }, Administration.Result(vistALink.Execute(s => s.GetAccessionAreas())).Select(a => a.Id + " " + a.Name));

			// The renewed token also comes back as the last TokenRefreshed client notice, and a
			// later token sign-on accepts it.
			var renewal = vistALink.Execute(s => s.ReNewToken(token));
			var renewed = Administration.Result(renewal).Token;
			Assert.NotEqual(token, renewed);
			Assert.Equal(renewed, renewal.Response.ClientNotices.Last(notice => notice.Type == ClientNoticeEnum.TokenRefreshed).Value);
			Assert.Equal("10001", Administration.Result(_signOn.Execute(s => s.Authenticate(new TokenAuthenticationRequestDto(renewed, _endPoint)))).Result.Duz);
		}

		[Fact]
		public void EmptyLookupsAreEmptyListsAndAnErrorKeepsTheCallersToken()
		{
			var file = Path.GetTempFileName();
			// A data file with one user who has no divisions, so each lookup has nothing to list.
			File.WriteAllText(file, "<VistA serverName=\"VISTA\" volume=\"ROU\" uci=\"VAH\" device=\"/dev/null\" numberOfAttempts=\"3\"><IntroText>Empty</IntroText>"
				+ "<User duz=\"1\" access=\"A1\" verify=\"VERIFY11!\" firstName=\"NO\" lastName=\"KEY\" initials=\"NK\" bloodBank=\"false\" verifyExpired=\"false\" divisions=\"\" /></VistA>");
			using (var empty = new VistAServer(file))
			{
				empty.Start(0);
				var endPoint = new VbecsEndPointDto(empty.Port, "127.0.0.1", VbecsEndPointAddressTypeEnum.IpAddress);
				var token = Administration.Result(_signOn.Execute(s => s.Authenticate(new AVAuthenticationRequestDto("A1", "VERIFY11!", false, endPoint)))).Result.Token.Token;
				var vistALink = Administration.Service<IVistALinkService>(new VistAUserIdentityDto("1", "KEY,NO", new AuthenticationTokenDto(token), endPoint));

				Assert.Empty(Administration.Result(vistALink.Execute(s => s.GetUsers())));
				Assert.Empty(Administration.Result(vistALink.Execute(s => s.GetDivisions())));
				Assert.Empty(Administration.Result(vistALink.Execute(s => s.GetAccessionAreas())));

				// Stopping the server makes the next lookup fail. Its response must not carry a
				// TokenRefreshed notice with a null value, so the caller's token is kept.
				empty.Stop();
				var failed = vistALink.Execute(s => s.GetDivisions());
				Assert.True(failed.Response.HasException);
				Assert.DoesNotContain(failed.Response.ClientNotices, notice => notice.Type == ClientNoticeEnum.TokenRefreshed && notice.Value == null);
			}
			File.Delete(file);
		}

		[Fact]
		public void TheVbecsEnvironmentAndAWindowsUsersDirectoryGroupsAreReported()
		{
			// The environment names the program's entry assembly, which the test runner's domain lacks: the check runs
			// in a domain whose entry assembly is an executable of the build (the VistA stand-in's, started without a data file)
			var domain = AppDomain.CreateDomain("Program", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				domain.ExecuteAssembly(typeof(VistAServer).Assembly.Location, new[] { "missing.xml" });
				domain.DoCallBack(CheckEnvironmentAndWindowsUsers);
				// The check's outcome comes back as text through the domain's data slot; a missing
				// or empty value means it passed.
				Assert.Equal(string.Empty, domain.GetData("failure") ?? string.Empty);
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		private static void CheckEnvironmentAndWindowsUsers()
		{
			try
			{
				check_environment_and_windows_users();
			}
			catch (Exception exception)
			{
				// Catches every exception, assert failures included, so the outcome crosses the
				// domain boundary as a string.
				AppDomain.CurrentDomain.SetData("failure", exception.ToString());
			}
		}

		private static void check_environment_and_windows_users()
		{
			var vbecs = Administration.Service<IVbecsAuthenticationService>();

			var environment = Administration.Result(vbecs.Execute(s => s.VbecsEnvironmentInfo())).Value;
			Assert.Equal(new object[] { false, "T", "2.3.0", "1", "VBECS Users" },
				new object[] { environment.IsProduction, environment.RepositoryEnvironment, environment.RepositoryVbecsVersion, environment.RepositoryRevision, environment.UsersAdGroupName });

			// Authenticating VBECSADMIN yields the user and administrator roles in that order; an
			// unknown logon is refused with AccessDenied.
			var admin = Administration.Result(vbecs.Execute(s => s.Authenticate(new UserAuthenticationRequestDto(true, "VBECSADMIN")))).Principal;
			Assert.Equal(new[] { UserRoles.VbecsUser, UserRoles.VbecsAdministrator }, admin.Roles);
			Assert.Equal(BusinessExceptionEnum.AccessDenied, vbecs.Execute(s => s.Authenticate(new UserAuthenticationRequestDto(false, "stranger"))).Response.BusinessException.Type);
		}
	}
}
