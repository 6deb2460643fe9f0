using System;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using VBECS.Domain.Services;
using VBECS.LegacyRepository.Session;
using VBECS.VistALinkRepository.Session;
using VBECS.Shared.Contracts.VistALink;

namespace VBECS.Tests
{
	/// <summary>
	/// The domain services as the administrator client reaches them: an adapter over the in-process command
	/// dispatcher working on the VBECS database, for a caller of the given roles
	/// </summary>
	internal static class Administration
	{
		/// <summary>
		/// One dispatcher serves every adapter, over the VistALink and legacy transaction managers.
		/// </summary>
		private static readonly ICommandDispatcher Dispatcher = new InProcCommandDispatcher(new TransManagerFactoryVistALink(), new TransManagerFactoryLegacy());

		public static IServiceAdapter<TService> Service<TService>(params UserRoles[] roles) where TService : class, IContract
		{
			// Calling with no roles gives an administrator.
			return new ServiceAdapter<TService>(Dispatcher, new Caller(roles.Length == 0 ? new[] { UserRoles.administrator } : roles));
		}

		public static IServiceAdapter<TService> ServiceWithoutPrincipal<TService>() where TService : class, IContract
		{
			// With null roles the caller has no principal, which the services refuse with an
			// authorization error.
			return new ServiceAdapter<TService>(Dispatcher, new Caller(null));
		}

		/// <summary>
		/// An administrator signed on to VistA with the identity
		/// </summary>
		public static IServiceAdapter<TService> Service<TService>(IVistAUserIdentity vistAUserIdentity) where TService : class, IContract
		{
			return new ServiceAdapter<TService>(Dispatcher, new Caller(new[] { UserRoles.administrator }) { VistAUserIdentity = vistAUserIdentity });
		}

		/// <summary>
		/// Runs the call and returns its result; fails with the business exception it answered with
		/// </summary>
		public static T Result<T>(IDtoResponseEnvelop<T> response)
		{
			// The business exception the call answered with is rethrown as is, so a test fails on
			// the service's own message.
			if (response.Response.HasException)
			{
				throw response.Response.BusinessException;
			}
			return response.Result;
		}

		/// <summary>
		/// The caller is its own user context, OS identity and principal.
		/// </summary>
		private class Caller : IUserContext, IOSIdentity, IPrincipal
		{
			private readonly UserRoles[] _roles;

			public Caller(UserRoles[] roles)
			{
				_roles = roles;
			}

			public IOSIdentity OSIdentity => this;
			public IVistAUserIdentity VistAUserIdentity { get; set; }
			public string CurrentDivisionCode { get; set; }
			public IPrincipal Principal => _roles == null ? null : this;
			public IVbecsEnvironment VbecsEnvironment { get; } = new VbecsEnvironment("VBECS Users", false, null, null, null, "T", null, null, null, null, null, "VBECS Users", null);
			/// <summary>
			/// The logon name is the account running the tests.
			/// </summary>
			public string LogonUserName => Environment.UserName;
			public string DisplayName => "Test Administrator";
			public UserRoles[] Roles => _roles;
		}
	}
}
