/*
 * Connects the client to a VistA server, trying a smart-card token first and falling back to an
 * access/verify code login. Authenticate serializes attempts and reports progress through
 * ConnectionStateChanged, while on_connect_command reads the single VistALink interface, fetches
 * server info, asks the broker for a token and shows modal dialogs on the UI dispatcher. Success
 * is announced by publishing VistALinkLoginEvent with the new user identity, and failures are
 * shown as toast messages. Connection state is read from the injected user context, which this
 * class never writes itself.
 */
using renrelio.vbecs.Control.DialogService;
using renrelio.VBECS.XWBRPCBroker;
using Unity;
using Unity.Resolution;
using Prism.Events;
using Prism.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using VBECS.Common2.ClientContext;
using VBECS.Common2.Dto.Interfacing;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using VBECS.Contract;
using VBECS.Contract.Events;
using VBECS.Contract.Interfaces;
using VBECS.Contract.Models.ToastMessage;
using VBECS.Module.VistALinkConnect.Context;
using VBECS.Module.VistALinkConnect.Resources;
using VBECS.Module.VistALinkConnect.ViewModels;
using VBECS.Shared.Contracts;

namespace VBECS.Module.VistALinkConnect.Service
{
    internal class VistALinkAuthenticationService : IVistALinkAuthenticationService
    {
        /// <summary>
        /// Guards Authenticate so that concurrent callers run only one connect attempt at a time.
        /// </summary>
        private readonly object _syncObject = new object();

        private readonly IServiceAdapter<IVistAAuthenticationService> _authService;
        private readonly IUnityContainer _container;
        private readonly ILoggerFacade _logger;
        private readonly IEventAggregator _eventAggregator;
        private readonly IServiceAdapter<IInterfacesService> _interfaceService;
        /// <summary>
        /// Window handle of the main application window, passed to the RPC broker when it is
        /// created.
        /// </summary>
        private readonly IntPtr? _parentFormHandle;
        private readonly IUserContext _userContext;

        public VistALinkAuthenticationService(IServiceAdapter<IVistAAuthenticationService> authService, IUserContext userContext, IUnityContainer container, ILoggerFacade logger, IEventAggregator eventAggregator, IServiceAdapter<IInterfacesService> interfaceService)
        {
            _authService = authService;
            _container = container;
            _logger = logger;
            _eventAggregator = eventAggregator;
            _interfaceService = interfaceService;
            _userContext = userContext;
            // The handle is captured once here, so a main window that is created or replaced later
            // is not seen by the broker.
            _parentFormHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;

            //subscribe to VistALink connection events
            eventAggregator.GetEvent<VistALinkConnectionLostEvent>().Subscribe(on_vistalink_connection_lost_event);
        }

        /// <summary>
        /// Only forwards the aggregator event as Disconnected, because no state of its own is held
        /// here.
        /// </summary>
        private void on_vistalink_connection_lost_event(VistALinkConnectionLostEventPayload obj)
        {
            //notify subscribers that the VistALink connection is lost
            ConnectionStateChanged?.Invoke(VistAConnectionStatusEnum.Disconnected);
        }

        /// <summary>
        /// Connected means the user context holds an identity with a non-null token; a missing
        /// context or identity counts as not connected.
        /// </summary>
        public bool IsConnectedToVista => _userContext?.VistAUserIdentity?.Token != null;

        /// <summary>
        /// Raised with Connecting, then Connected or Disconnected, around each real attempt, and
        /// with Disconnected when the connection-lost event arrives; handlers run on the raising
        /// thread.
        /// </summary>
        public event VistAConnectionStatusEventHandler ConnectionStateChanged;

        public bool Authenticate()
        {
            // Fast path without taking the lock when a token is already present.
            if (this.IsConnectedToVista)
                return true;

            lock (_syncObject)
            {
                // Re-checked inside the lock because another thread may have logged in while this
                // one waited.
                if (this.IsConnectedToVista)
                    return true;

                //notify status handlers that we're connecting
                ConnectionStateChanged?.Invoke(VistAConnectionStatusEnum.Connecting);

                // Runs the whole interactive login and may block for as long as the dialogs stay
                // open.
                var connected = on_connect_command();

                //notify status handlers
                ConnectionStateChanged?.Invoke(connected ? VistAConnectionStatusEnum.Connected : VistAConnectionStatusEnum.Disconnected);

                return connected;
            }
        }

        /// <summary>
        /// Gives three results that the caller treats differently: null after a connect exception,
        /// an empty string when the broker reports no exception and no application handle, and
        /// otherwise the broker's application handle, which may itself be null.
        /// </summary>
        protected virtual string get_token_piv(IVbecsEndPoint endPoint)
        {
            using (var broker = new XwbRpcBroker(_parentFormHandle))
            {
                bool hasException;
                try
                {
                    // The callback rethrows any broker error so that the catch below can log it
                    // and return null.
                    hasException = broker.Connect(endPoint, exception => { throw exception; }, false);
                }
                catch (Exception x)
                {
                    // An aggregate error is split so that each inner message gets its own log
                    // entry.
                    if (x is AggregateException)
                        foreach (var exx in ((AggregateException)x).InnerExceptions)
                            _logger.Log(string.Format("Failed to login into XwbRpcBroker [{0}]", exx.Message), Category.Warn, Priority.Medium);
                    else
                        _logger.Log(string.Format("Failed to login into XwbRpcBroker [{0}]", x.Message), Category.Warn, Priority.Medium);
                    return null;
                }

                // The empty string is the value the caller reads as the user cancelling
                // certificate selection.
                if (!hasException && broker.AppHandle == null)
                    return string.Empty;
                else
                    return broker.AppHandle;
            }
        }

        /// <summary>
        /// Shows the server details in PIV mode on the UI thread and returns true only when the
        /// dialog result is true, so a null result counts as declined.
        /// </summary>
        protected virtual bool confirm_vista_info(VistAServerInfoDto vistAServerInfo)
        {
            AccessVerifyViewModel vm = _container.Resolve<AccessVerifyViewModel>();
            vm.VistAServerInfo = vistAServerInfo;
            vm.PivMode = true;

            bool? result = false;
            Application.Current.Dispatcher.Invoke(() =>
            {
                result = DialogService.Instance.ShowDialog(vm);
            });
            if (result != true)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Same dialog with PIV mode off; the returned view model carries the entered access,
        /// verify and change-request values, and null means the dialog was not confirmed.
        /// </summary>
        protected virtual AccessVerifyViewModel get_access_verify(VistAServerInfoDto vistAServerInfo)
        {
            AccessVerifyViewModel vm = _container.Resolve<AccessVerifyViewModel>();
            vm.VistAServerInfo = vistAServerInfo;
            vm.PivMode = false;

            bool? result = false;
            Application.Current.Dispatcher.Invoke(() =>
            {
                result = DialogService.Instance.ShowDialog(vm);
            });
            if (result != true)
                return null;
            else
                return vm;
        }

        private bool on_connect_command()
        {
            // Asks the interface service for the interfaces of the VistALink type.
            var vistInterfacesEnvelop = _interfaceService.Execute<InterfaceAdminDto>(s => s.GetInterfaces(new InterfaceRequestDto(InterfacingTypeEnum.VistALink)));
            if (vistInterfacesEnvelop.Response.HasException)
                return false;
            // Single requires exactly one interface; zero or several make it throw, and nothing in
            // this method catches that.
            var vistaInterface = vistInterfacesEnvelop.Result.Single();

            //get server info
            var vistAServerInfo = _authService.Execute<VistAServerInfoDto>(s => s.GetServerInfo(vistaInterface.ExternalVistALinkAttributes.EndPoint), true);
            // A server-info failure stops the attempt before any token or credential prompt is
            // shown.
            if (vistAServerInfo.Response.HasException)
            {
                _eventAggregator.GetEvent<AddToastMessageEvent>().Publish(new AddToastMessageEventPayload(new WarningToastMessage(Guid.NewGuid(), "VistALink Connect", "Failed to connect to VistA link server")));
                return false;
            }

            //PIV auth!
            string token = get_token_piv(vistaInterface.ExternalVistALinkAttributes.BrokerEndPoint);
            //Presence of result with no error indicates successful authentication
            if (token == string.Empty)
            {
                // An empty token ends the attempt without trying access/verify, whereas a null
                // token drops straight to the access/verify loop below.
                _eventAggregator.GetEvent<AddToastMessageEvent>().Publish(new AddToastMessageEventPayload(new InformToastMessage(Guid.NewGuid(), "VistALink Connect", "User canceled PIV certificate selection", 5000)));
                return false;
            }

            if (!string.IsNullOrEmpty(token))
            {
                // Declining the server confirmation returns false rather than falling back.
                if (!confirm_vista_info(vistAServerInfo.Result))
                    return false;

                // Sends the broker token together with the VistA endpoint from the interface
                // attributes.
                var authPIVResponce = _authService.Execute<AuthenticationResponceDto>(s => s.Authenticate(new TokenAuthenticationRequestDto(token, vistaInterface.ExternalVistALinkAttributes.EndPoint)));

                try
                {
                    if (authPIVResponce.Response.HasException)
                        return false;

                    // The thrown error is caught below, logged, and then control falls through to
                    // the access/verify login.
                    if (authPIVResponce.Result.Error != null)
                        throw new ApplicationException(authPIVResponce.Result.Error.Message);

                    // Existing toasts are closed before the success toast so that earlier warnings
                    // do not linger.
                    _eventAggregator.GetEvent<CloseToastMessagesEvent>().Publish(new CloseToastMessagesEventPayload(true));
                    _eventAggregator.GetEvent<AddToastMessageEvent>().Publish(new AddToastMessageEventPayload(new SuccessToastMessage(Guid.NewGuid(), "VistALink Connect", Messages.VistALinkConnectPIV, 5000)));
                    // The login event carries DUZ, name, a container-resolved token object built
                    // from the returned token string, the endpoint and the server info.
                    _eventAggregator.GetEvent<VistALinkLoginEvent>().Publish(new VistALinkLoginEventPayload(new VistAUserIdentity(authPIVResponce.Result.Result.Duz, authPIVResponce.Result.Result.Name, _container.Resolve<IAuthenticationToken>(new ParameterOverride("token", authPIVResponce.Result.Result.Token.Token)), vistaInterface.ExternalVistALinkAttributes.EndPoint, vistAServerInfo.Result)));

                    return true;
                }
                catch (Exception x)
                {
                    _logger.Log($"VistA authentication failed with Broker's token received based on IAM SSO token.{Environment.NewLine}Error:{x.Message}", Category.Warn, Priority.Medium);
                }
            }

            //that didn't work...attempt av verify
            _logger.Log("Failover to backdoor broker", Category.Warn, Priority.Medium);
            // Repeats the prompt after a wrong access/verify pair and leaves only on success,
            // cancel or a non-retryable error.
            while (true)
            {
                var vm = get_access_verify(vistAServerInfo.Result);
                if (vm == null)
                    return false;

                var authAVResponce = _authService.Execute<AuthenticationResponceDto>(s => s.Authenticate(new AVAuthenticationRequestDto(vm.Access, vm.Verify, vm.RequestVerifyChange, vistaInterface.ExternalVistALinkAttributes.EndPoint)));
                // A transport-level exception ends the attempt with no toast from this method.
                if (authAVResponce.Response.HasException)
                    return false;

                if (authAVResponce.Result.Error != null)
                {
                    // Wrong credentials: warn and show the dialog again.
                    if (authAVResponce.Result.Error.Type == AuthenticationErrorEnum.InvalidAccessVerify)
                    {
                        _eventAggregator.GetEvent<AddToastMessageEvent>().Publish(new AddToastMessageEventPayload(new WarningToastMessage(Guid.NewGuid(), "VistALink Connect", authAVResponce.Result.Error.Message, 5000)));
                        continue;
                    }

                    // The server requires a new verify code, so the change dialog is looped until
                    // the change succeeds or the user cancels.
                    if (authAVResponce.Result.Error.Type == AuthenticationErrorEnum.ChangeVerifyRequested)
                    {
                        _eventAggregator.GetEvent<AddToastMessageEvent>().Publish(new AddToastMessageEventPayload(new WarningToastMessage(Guid.NewGuid(), "VistALink Connect", "Access/verify change is requested", 5000)));
                        while (true)
                        {
                            //create change verify modal dialog
                            var changeAvVm = new ChangeAccessVerifyViewModel();
                            bool? result = false;
                            Application.Current.Dispatcher.Invoke(() => { result = DialogService.Instance.ShowDialog(changeAvVm); });
                            if (result != true)
                                return false;

                            // Reuses the access code from the first dialog with the current and
                            // new verify codes from the change dialog.
                            authAVResponce = _authService.Execute<AuthenticationResponceDto>(s => s.Authenticate(new AVAuthenticationRequestDto2(vm.Access, changeAvVm.CurrentVerify, changeAvVm.NewVerify, vistaInterface.ExternalVistALinkAttributes.EndPoint)));
                            if (authAVResponce.Response.HasException)
                                return false;

                            // On failure the warning is posted about 500 ms later on a background
                            // continuation, with the message passed as the continuation state, and
                            // the change dialog opens again.
                            if (authAVResponce.Result.Error == null)
                                break;
                            else
                                Task.Delay(500).ContinueWith((t, message) => _eventAggregator.GetEvent<AddToastMessageEvent>().Publish(new AddToastMessageEventPayload(new WarningToastMessage(Guid.NewGuid(), "VistALink Connect", (string)message))), authAVResponce.Result.Error.Message);
                        }
                    }

                    // After a successful change Error is null, so this branch catches only error
                    // types other than the two handled above.
                    if (authAVResponce.Result.Error != null)
                    {
                        _eventAggregator.GetEvent<AddToastMessageEvent>().Publish(new AddToastMessageEventPayload(new WarningToastMessage(Guid.NewGuid(), "VistALink Connect", authAVResponce.Result.Error.Message)));
                        return false;
                    }
                }

                // Reading the nested result or resolving the token object can throw; any such
                // exception becomes a warning toast and a false result.
                try
                {
                    _eventAggregator.GetEvent<CloseToastMessagesEvent>().Publish(new CloseToastMessagesEventPayload(true));
                    _eventAggregator.GetEvent<AddToastMessageEvent>().Publish(new AddToastMessageEventPayload(new SuccessToastMessage(Guid.NewGuid(), "VistALink Connect", Messages.VistALinkConnectAV, 5000)));
                    // Same identity construction as the PIV path, with the access/verify success
                    // message shown instead.
                    _eventAggregator.GetEvent<VistALinkLoginEvent>().Publish(new VistALinkLoginEventPayload(new VistAUserIdentity(authAVResponce.Result.Result.Duz, authAVResponce.Result.Result.Name, _container.Resolve<IAuthenticationToken>(new ParameterOverride("token", authAVResponce.Result.Result.Token.Token)), vistaInterface.ExternalVistALinkAttributes.EndPoint, vistAServerInfo.Result)));

                    return true;
                }
                catch (Exception)
                {
                    _eventAggregator.GetEvent<AddToastMessageEvent>().Publish(new AddToastMessageEventPayload(new WarningToastMessage(Guid.NewGuid(), "VistALink Connect", "Failed to establish connection with VistA", 5000)));
                    return false;
                }
            }
        }
    }
}
