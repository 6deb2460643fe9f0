/*
 * Edits an endpoint's address and port and tracks whether the edits differ from the last committed
 * endpoint. Changes are committed through a caller-supplied callback on a background task.
 * Property setters raise change notifications that recompute IsDirty against EndPointModel. The
 * action builds a new endpoint DTO, and only a true result from the callback makes it the new
 * baseline. Localhost endpoints keep their address fixed and expose only the port for editing.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Prism.Commands;
using VBECS.ClientDomain.Validators;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Contract.Interfaces;
using System.Windows;
using renrelio.vbecs.Control.DialogService;
using FluentValidation;
using renrelio.vbecs.UI.Resources.Resources;
using VBECS.Shared.Contracts;

namespace VBECS.ClientDomain.ViewModels
{
    /// <summary>
    /// UI presenter control for the EndPoint
    /// </summary>
    public class UpdateEndPointViewModel : ValidatableControlViewModel
    {
        /// <summary>
        /// The last committed endpoint and the baseline for IsDirty and Reset; it is replaced only
        /// after a successful action, and null means nothing has been committed yet.
        /// </summary>
        protected VbecsEndPointDto EndPointModel;
        protected readonly Func<VbecsEndPointDto, bool> _actionCommandExt;

        private string _address;
        private int _portNumber;

        private string _title;
        private string _actionName;


        /// <summary>
        /// Command that runs the action
        /// </summary>
        public DelegateCommand ActionCommand { get; }

        /// <summary>
        /// Wraps the port in a localhost endpoint, so the address stays "localhost" and only the
        /// port can be edited.
        /// </summary>
        public UpdateEndPointViewModel(int portNumber, string title, string actionName, Func<VbecsEndPointDto, bool> actionCommand, IAppSettingsPresenter appSettingsPresenter)
            : this(new VbecsEndPointDto(portNumber, "localhost", VbecsEndPointAddressTypeEnum.Localhost)
                , title, actionName, actionCommand, appSettingsPresenter)
        { }

        /// <summary>
        /// Create a view model with an action command
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="title"></param>
        /// <param name="actionName"></param>
        /// <param name="actionCommand">The action</param> 
        /// <param name="appSettingsPresenter"></param>
        public UpdateEndPointViewModel(VbecsEndPointDto endPoint, string title, string actionName, Func<VbecsEndPointDto, bool> actionCommand, IAppSettingsPresenter appSettingsPresenter)
            : this(endPoint, title, actionName, actionCommand, new UpdateEndPointViewModelValidator(), appSettingsPresenter)
        {        }
        /// <summary>
        /// Creates a view model wit the additional fluent validator instance
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="title"></param>
        /// <param name="actionName"></param>
        /// <param name="actionCommand"></param>
        /// <param name="validator"></param>
        /// <param name="appSettingsPresenter"></param>
        public UpdateEndPointViewModel(VbecsEndPointDto endPoint, string title, string actionName, Func<VbecsEndPointDto, bool> actionCommand, IValidator validator, IAppSettingsPresenter appSettingsPresenter)
            : base(validator, appSettingsPresenter)
        {
            // EndPointModel is assigned before Address and PortNumber because their setters and
            // the dirty check read it; setting them from the same endpoint leaves IsDirty false.
            // With a null endpoint they keep null and 0.
            EndPointModel = endPoint;
            _actionCommandExt = actionCommand;
            ActionCommand = new DelegateCommand(on_action_command);
            Title       = title;
            ActionName  = actionName;
            if (endPoint != null)
            {
                Address     = endPoint.Address;
                PortNumber  = endPoint.PortNumber;
            }
        }

        /// <summary>
        /// Runs on the background task after the action ends, receiving false on failure or
        /// exception. It is called outside the try block, so an exception thrown here is not
        /// caught.
        /// </summary>
        protected virtual void on_action_command_executed(bool success)
        { }
        protected virtual void on_action_command()
        {
            // IsBusy is raised before the work starts and always cleared in the finally block, so
            // the busy state covers the whole call.
            IsBusy = true;
            Task.Run(() =>
            {
                var result = false;
                try
                {
                    var isIp = IPAddress.TryParse(Address, out var ipAddress);
                    var endPoint = new VbecsEndPointDto(PortNumber, Address, IsNotLocalHost || EndPointModel == null
                        ? isIp ? VbecsEndPointAddressTypeEnum.IpAddress : VbecsEndPointAddressTypeEnum.DnsName
                        : VbecsEndPointAddressTypeEnum.Localhost);

                    // The callback decides whether the change is committed; false leaves the edits
                    // in place and still dirty.
                    result = _actionCommandExt(endPoint);
                    if (result)
                    {
                        // The new endpoint becomes the baseline before Address and PortNumber are
                        // reassigned, so their change handlers compare against it.
                        EndPointModel   = endPoint;
                        Address         = endPoint.Address;
                        PortNumber      = endPoint.PortNumber;
                        IsDirty         = false;
                        // Blocks this background thread until the UI dispatcher has processed
                        // queued work of higher priority than ContextIdle.
                        Application.Current.Dispatcher.Invoke(()=>{}, System.Windows.Threading.DispatcherPriority.ContextIdle);
                    }

                }
                catch (Exception ex)
                {
                    // The error dialog goes through the UI dispatcher because this code runs off
                    // the UI thread; result stays false.
                    Application.Current.Dispatcher.Invoke(() => DialogService.Instance.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
                }
                finally
                {
                    IsBusy = false;
                }
                on_action_command_executed(result);
            });
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "IsBusy")
                return;
            // For example, with a committed port of 8080, typing 8081 sets IsDirty true and typing
            // 8080 again clears it. With no model, any value counts as dirty.
            if (propertyName == "PortNumber" || propertyName == "Address")
            {
	            IsDirty = PortNumber != EndPointModel?.PortNumber
                          || Address != EndPointModel?.Address;
            }
        }

        /// <summary>
        /// Address can be changed if the endpoint is not a localhost
        /// </summary>
        public string Address
        {
            get { return _address; }
            set
            {
                // A localhost model accepts only "localhost"; any other value, null included,
                // throws.
                if (value != "localhost" && EndPointModel != null && EndPointModel.AddressType == VbecsEndPointAddressTypeEnum.Localhost)
                    throw new InvalidOperationException("Can't set address for localhost endpoit");
                SetProperty(ref _address, value);
            }
        }

        /// <summary>
        /// Indicates that the User can change the address
        /// </summary>
        public bool IsNotLocalHost { get { return EndPointModel != null && EndPointModel.AddressType != VbecsEndPointAddressTypeEnum.Localhost; } }

        /// <summary>
        /// Depending on user's capability to change the address, presents the label for the PortNumber
        /// </summary>
        public string Description { get { return IsNotLocalHost ? "Please enter a TCP/IP address or a Fully Qualified Domain Name (FQDN) in the first box and Port number in the second box" : "Please enter Port number in the second box"; } }


        /// <summary>
        /// PortNumber
        /// </summary>
        public int PortNumber
        {
            get { return _portNumber; }
            set { SetProperty(ref _portNumber, value); }
        }


        /// <summary>
        /// The title
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        /// <summary>
        /// The Action name
        /// </summary>
        public string ActionName
        {
            get { return _actionName; }
            set { SetProperty(ref _actionName, value); }
        }

        /// <summary>
        /// Does nothing unless dirty; otherwise it restores the committed address and port, or null
        /// and 0 when there is no model.
        /// </summary>
        public override void Reset()
        {
            if (!IsDirty) return;
            if (EndPointModel == null)
            {
                Address = null;
                PortNumber = 0;
            }
            else
            {
                Address = EndPointModel.Address;
                PortNumber = EndPointModel.PortNumber;
            }
        }
    }

}
