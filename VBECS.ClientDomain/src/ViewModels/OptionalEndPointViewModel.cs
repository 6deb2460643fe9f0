/*
 * Endpoint editor whose value can be switched off through HasValue, built on
 * UpdateEndPointViewModel with an OptionalEndPointViewModelValidator. _hasValueModel holds the
 * saved on/off state and _hasValue holds the edited one, and the editor is dirty while the two
 * differ. Running the action builds an endpoint DTO, or null when the value is off, and passes it
 * to the callback on a worker thread. On success the result becomes the new saved state.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using FluentValidation;
using renrelio.vbecs.Control.DialogService;
using System.Windows;
using VBECS.ClientDomain.Validators;
using VBECS.Common2.Dto.VbecsEndPoint;
using VBECS.Contract.Interfaces;
using VBECS.Shared.Contracts;

namespace VBECS.ClientDomain.ViewModels
{
    public class OptionalEndPointViewModel : UpdateEndPointViewModel
    {
        private bool _hasValueModel;
        private bool _hasValue;

        public OptionalEndPointViewModel(VbecsEndPointDto endPoint, bool isEnabled, string title, string actionName,
            Func<VbecsEndPointDto, bool> actionCommand, IAppSettingsPresenter appSettingsPresenter) :
            base(endPoint, title, actionName, actionCommand, new OptionalEndPointViewModelValidator(), appSettingsPresenter)
        {
            _hasValue = isEnabled;
            // Without an endpoint there is nothing to enable, whatever isEnabled says.
            if (endPoint == null) { _hasValue = false; }
            _hasValueModel = _hasValue;
        }

        public bool IsNotLocalHost
        {
            get
            {
                // True when there is no model or when the model's address type is not Localhost.
                return EndPointModel == null ||
                    EndPointModel != null && EndPointModel.AddressType != VbecsEndPointAddressTypeEnum.Localhost;
            }
        }

        public bool HasValue
        {
            get { return _hasValue; }
            set
            {
                SetProperty(ref _hasValue, value);
                // Makes bound views re-query the errors of both fields after the flag changes.
                OnErrorsChanged(nameof(PortNumber));
                OnErrorsChanged(nameof(Address));
            }
        }

        protected override void on_action_command()
        {
            IsBusy = true;
            Task.Run(() =>
            {
                bool actionSucceeded = false;
                try
                {
                    var isIp = IPAddress.TryParse(Address, out IPAddress discard);
                    var endPoint = HasValue
                        ? new VbecsEndPointDto(PortNumber, Address, IsNotLocalHost || EndPointModel == null
                            ? (isIp ? VbecsEndPointAddressTypeEnum.IpAddress : VbecsEndPointAddressTypeEnum.DnsName)
                            : VbecsEndPointAddressTypeEnum.Localhost)
                        : null;

                    // The callback gets a null DTO when HasValue is off.
                    actionSucceeded = _actionCommandExt(endPoint);
                    if (actionSucceeded)
                    {
                        _hasValueModel = HasValue;
                        if (endPoint != null)
                        {
                            EndPointModel = endPoint;
                            Address = endPoint.Address;
                            PortNumber = endPoint.PortNumber;
                        }
                        IsDirty = false;
                    }
                }
                catch (Exception ex)
                {
                    Application.Current.Dispatcher.Invoke(() => DialogService.Instance.ShowMessageBox(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK));
                }
                finally
                {
                    IsBusy = false;
                }
                // Runs after IsBusy is cleared, and receives false after an exception too.
                on_action_command_executed(actionSucceeded);
            });
        }

        protected override void do_on_property_changed(string propertyName = null)
        {
            if (propertyName == nameof(HasValue))
            {
                IsDirty = !(_hasValueModel == HasValue);
            }

            base.do_on_property_changed(propertyName);
        }

        public override void Reset()
        {
            base.Reset();
            // base.Reset runs first. HasValue is restored only if the editor is still dirty after
            // that.
            if (IsDirty)
            {
                HasValue = _hasValueModel;
            }
        }
    }
}
