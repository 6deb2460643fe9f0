/*
 * Backs the access/verify logon dialog. The view binds to PivMode, Access, Verify and
 * RequestVerifyChange, and the validator passed to the base class checks them. ConnectCommand
 * closes the dialog by setting DialogResult to true. Every property notification goes through the
 * OnPropertyChanged override, which marks the form as touched and makes the command re-query
 * can_connect, so the button state follows the fields as they are edited.
 */
using Prism.Commands;
using VBECS.Common2.Dto.VistALink;
using VBECS.ClientDomain;
using VBECS.Module.VistALinkConnect.Validators;

namespace VBECS.Module.VistALinkConnect.ViewModels
{
    public class AccessVerifyViewModel : ValidatableBindableBase
    {
        /// <summary>
        /// Stays false until the first property notification after construction, so a fresh form
        /// with no validation errors still keeps Connect disabled until some property is set.
        /// </summary>
        private bool _isNotInitialState;
        private bool? _dialogResult;

        #region Fields

        private bool _pivMode;
        private string _access;
        private string _verify;
        private bool _requestVerifyChange;
        private VistAServerInfoDto _vistAServerInfo;


        #endregion

        #region Initialize

        public AccessVerifyViewModel()
            : base(new AccessVerifyViewModelValidator())
        {
            ConnectCommand = new DelegateCommand(on_connect_command, can_connect);
            ConnectCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region Callbacks

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Set by a notification from any property, including DialogResult or PivMode, not only
            // by typed credentials.
            _isNotInitialState = true;
            ConnectCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region DelegateCommands

        public DelegateCommand ConnectCommand { get; }

        #endregion

        public string WindowCaption { get; set; } = "Connect To VistALink";

        private bool can_connect()
        {
            // && binds tighter than ||, so PivMode alone enables Connect. For example, PivMode
            // false with no errors and nothing changed yet gives false, while PivMode true with
            // validation errors gives true.
            return PivMode || !HasErrors && _isNotInitialState;
        }

        private void on_connect_command()
        {
            DialogResult = true;
        }

        #region Properties

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set { SetProperty(ref _dialogResult, value); }
        }

        public bool PivMode
        {
            get { return _pivMode; }
            set { SetProperty(ref _pivMode, value); }
        }

        public string Access
        {
            get { return _access; }
            set { SetProperty(ref _access, value); }
        }

        public string Verify
        {
            get { return _verify; }
            set { SetProperty(ref _verify, value); }
        }

        public bool RequestVerifyChange
        {
            get { return _requestVerifyChange; }
            set { SetProperty(ref _requestVerifyChange, value); }
        }

        public VistAServerInfoDto VistAServerInfo
        {
            // ReSharper disable once UnusedMember.Global
            get { return _vistAServerInfo; }
            set { SetProperty(ref _vistAServerInfo, value); }
        }

        #endregion
    }
}
