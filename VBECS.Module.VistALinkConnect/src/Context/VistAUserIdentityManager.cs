using System;
using Unity;
using Unity.Resolution;
using Prism.Events;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Common2.ServiceContract;
using VBECS.Contract.Events;
using VBECS.Contract.Interfaces;
using VBECS.Contract.Models.ToastMessage;

namespace VBECS.Module.VistALinkConnect.Context
{
	/// <summary>
	/// Keeps the token of the current VistA user identity in the client context up to date.
	/// </summary>
	internal class VistAUserIdentityManager : IVistAUserIdentityManager
	{
		private readonly IUserContext _userContext;
		private readonly IServiceAdapter<IVistALinkService> _vistALinkService;
		private readonly IEventAggregator _eventAggregator;
		private readonly IUnityContainer _container;

		/// <summary>
		/// This class provides operation of VistA user identity.
		/// It only manage applicatoin client context.
		/// No VistA user identity reference passed outside of VistALinkConnectModule.
		/// </summary>
		/// <param name="userContext">User context to hold VistA user identity</param>
		/// <param name="vistALinkService">VistALink client-side service adapter</param>
		/// <param name="eventAggregator">For publishing VistALink connection events</param>
		/// <param name="container">Used for resolving token instance</param>
		public VistAUserIdentityManager(
			IUserContext userContext,
			IServiceAdapter<IVistALinkService> vistALinkService,
			IEventAggregator eventAggregator,
			IUnityContainer container)
		{
			_userContext = userContext;
			_vistALinkService = vistALinkService;
			_eventAggregator = eventAggregator;
			_container = container;
		}

		/// <summary>
		/// A null token clears the identity's token. A non-null token while there is no identity
		/// throws, and a null token with no identity does nothing.
		/// </summary>
		public void UpdateCurrentToken(string token)
		{
			// Only vistA user identity is under management
			var identity = (VistAUserIdentity)_userContext.VistAUserIdentity;
			if (identity == null)
			{
				// If user context vistA user identity is null, exception must by thrown out
				if (token != null)
				{
					throw new ApplicationException("Can't update current VistA token in client context");
				}
				// The token is null, no action is performed
				return;
			}

			(identity.Token as IDisposable)?.Dispose();

			// The old token is disposed but still referenced, so this check sees it. The
			// lost-connection toast and event fire only when a token goes to none, not when it was
			// already null.
			if (identity.Token != null && token == null)
			{
				// If token is null, publish event, fire toat and force module to log out.
				_eventAggregator.GetEvent<AddToastMessageEvent>()
					.Publish(new AddToastMessageEventPayload(new WarningToastMessage(Guid.NewGuid(), "VistALink Connect", "VistALink connection is lost.")));
				_eventAggregator.GetEvent<VistALinkConnectionLostEvent>().Publish(new VistALinkConnectionLostEventPayload());
			}

			// The "token" name must match the constructor parameter of the registered
			// IAuthenticationToken type.
			identity.Token = token == null ? null : _container.Resolve<IAuthenticationToken>(new ParameterOverride("token", token));
		}

		/// <summary>
		/// Asks the service to renew the token. The result is not awaited or used here.
		/// </summary>
		public void RenewToken(string token)
		{
			_vistALinkService.ExecuteAsync<AuthenticationTokenDto>(s => s.ReNewToken(token), true);
		}
	}
}
