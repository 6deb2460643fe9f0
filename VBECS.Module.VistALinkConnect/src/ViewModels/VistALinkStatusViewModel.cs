/*
 * Shows the VistALink connection state in the status bar and reacts to clicks on it. The
 * constructor seeds ConnectionStatus from the authentication service, subscribes to its
 * ConnectionStateChanged event and starts a logon on a worker task. Later state changes arrive
 * through the event handler. ConnectToVistACommand opens the connection-properties dialog when
 * connected and starts another logon when not.
 */
using Unity;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows;
using System.Threading.Tasks;
using VBECS.Contract.Models.ToastMessage;
using VBECS.Contract.Interfaces;
using renrelio.vbecs.Control.Controls.VistaLinkStatusControl;
using renrelio.vbecs.Control.DialogService;

namespace VBECS.Module.VistALinkConnect.ViewModels
{
    public class VistALinkStatusViewModel : BindableBase
    {
        private readonly IUnityContainer _container;

        private VistaLinkStatus _connectionStatus;
        public DelegateCommand<ToastMessageBase> ConnectToVistACommand { get; set; }

        public VistaLinkStatus ConnectionStatus
        {
            get => _connectionStatus;
            set => SetProperty(ref _connectionStatus, value);
        }

        public VistALinkStatusViewModel(IVistALinkAuthenticationService vistaAuthService, IUnityContainer container)
        {
            _container = container;
            ConnectToVistACommand = new DelegateCommand<ToastMessageBase>(on_connect_to_vista_command);
            ConnectionStatus = vistaAuthService.IsConnectedToVista
                ? VistaLinkStatus.Connected
                : VistaLinkStatus.Disconnected;
            // Subscribed after the initial status is read and before Authenticate starts, so any
            // state change raised by that logon reaches the handler.
            vistaAuthService.ConnectionStateChanged += VistaAuthServiceOnConnectionStateChanged;

            // The task is not awaited, so the constructor returns at once and the view loads while
            // logon runs. Progress reaches this view model only through ConnectionStateChanged.
            Task.Run(() =>
            {
                return vistaAuthService.Authenticate();
            });
        }

        private void VistaAuthServiceOnConnectionStateChanged(VistAConnectionStatusEnum status)
        {
            // Any value other than these three leaves ConnectionStatus unchanged.
            switch (status)
            {
                case VistAConnectionStatusEnum.Connected:
                    ConnectionStatus = VistaLinkStatus.Connected;
                    break;

                case VistAConnectionStatusEnum.Connecting:
                    ConnectionStatus = VistaLinkStatus.Connecting;
                    break;

                case VistAConnectionStatusEnum.Disconnected:
                    ConnectionStatus = VistaLinkStatus.Disconnected;
                    break;
            }
        }

        private void on_connect_to_vista_command(ToastMessageBase toastMessage)
        {
            if (ConnectionStatus == VistaLinkStatus.Connected)
            {
                var vm = _container.Resolve<VistAPropertiesViewModel>();

                // Shown through the application dispatcher so that the window is created on the UI
                // thread, whichever thread the command runs on.
                Application.Current.Dispatcher.Invoke((new Action(() =>
                {
                    DialogService.Instance.ShowDialog(vm);
                })));
                return;
            }

            // Both module classes register this service with a container-controlled lifetime, so
            // this resolves the same instance the constructor subscribed to.
            var authService = _container.Resolve<IVistALinkAuthenticationService>();

            Task.Run(() =>
            {
                return authService.Authenticate();
            });
        }
    }
}
