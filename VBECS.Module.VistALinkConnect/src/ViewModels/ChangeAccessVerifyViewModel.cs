/*
 * Backs the change-verify-code dialog, whose three fields are checked by the validator handed to
 * the base class. OkCommand is enabled only while HasErrors is false, and it closes the dialog by
 * setting DialogResult to true. Every property notification re-queries the command, so the OK
 * button follows validation as the fields change.
 */
using Prism.Commands;
using VBECS.ClientDomain;
using VBECS.Module.VistALinkConnect.Validators;

namespace VBECS.Module.VistALinkConnect.ViewModels
{
    public class ChangeAccessVerifyViewModel : ValidatableBindableBase
    {
        private bool? _dialogResult;

        #region Fields

        private string _currentVerify;
        private string _newVerify;
        private string _confirmNewVerify;


        #endregion

        #region Initialize

        public ChangeAccessVerifyViewModel()
            : base(new ChangeAccessVerifyViewModelValidator())
        {
            OkCommand = new DelegateCommand(on_connect_command, can_connect);
            // Runs validation over the starting values so that HasErrors already reflects the
            // untouched form when OkCommand is first queried on the next line.
            ValidateAllProperties();
            OkCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region Callbacks

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            OkCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region DelegateCommands

        public DelegateCommand OkCommand { get; }

        #endregion

        public string WindowCaption { get; set; } = "VistA Logon - Change Verify Code";

        private bool can_connect()
        {
            return !HasErrors;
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

        public string CurrentVerify
        {
            get { return _currentVerify; }
            set { SetProperty(ref _currentVerify, value); }
        }

        public string NewVerify
        {
            get { return _newVerify; }
            set
            {
                SetProperty(ref _newVerify, value);
                // Also notifies the confirmation field, so anything bound to that field re-reads
                // it when the new code changes. ConfirmNewVerify does the same in reverse, keeping
                // the pair in step whichever one is edited.
                RaisePropertyChanged(nameof(ConfirmNewVerify));
            }
        }

        public string ConfirmNewVerify
        {
            get { return _confirmNewVerify; }
            set
            {
                SetProperty(ref _confirmNewVerify, value);
                RaisePropertyChanged(nameof(NewVerify));
            }
        }

        #endregion
    }
}
