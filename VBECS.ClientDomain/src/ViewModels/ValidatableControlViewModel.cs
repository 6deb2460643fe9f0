using System.Runtime.CompilerServices;
using FluentValidation.Results;
using VBECS.Contract.Interfaces;
using FluentValidation;
using VBECS.ClientDomain.Interfaces;

namespace VBECS.ClientDomain.ViewModels
{
    /// <summary>
    /// Abstract viewmodel class that contains flags related to the status and state of the controls
    /// </summary>
    public abstract class ValidatableControlViewModel : ValidatableBindableBase, IUpdateControlViewModel
    {
        private readonly IAppSettingsPresenter _appSettingsPresenter;

        private bool _isBusy;
        private bool _isDirty;
        private bool _isDirtyAndValid;
        private bool _isExclusive;


        protected ValidatableControlViewModel(IValidator validator, IAppSettingsPresenter appSettingsPresenter = null)
            : base(validator)
        {
            _appSettingsPresenter = appSettingsPresenter;
        }


        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set { SetProperty(ref _isDirty, value); }
        }

        public bool IsDirtyAndValid
        {
            get { return _isDirtyAndValid; }
            set { SetProperty(ref _isDirtyAndValid, value); }
        }

        public bool IsExclusive
        {
            get { return _isExclusive; }
            set { SetProperty(ref _isExclusive, value); }
        }
        public abstract void Reset();

        /// <summary>
        /// Sets flags after the generall PropertyChanged handling
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            // The base notification goes out first. The derived flags are then updated and raise
            // their own notifications.
            base.OnPropertyChanged(propertyName);
            do_on_property_changed(propertyName);
        }

        /// <summary>
        /// Implement actions after PropertyChanged handling
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void do_on_property_changed(string propertyName = null)
        {
            // Skipping these keeps the IsExclusive assignment below from re-entering.
            // IsDirtyAndValid is not skipped, but setting it to the same value raises nothing.
            if (propertyName == "IsExclusive" || propertyName == "IsBusy") return;
            // Recomputed on every other property change, so it is true only while dirty with no
            // validation errors.
            IsDirtyAndValid = IsDirty && !HasErrors;

            // Keep other ViewModels from calling commands if something is IsDirty
            if (propertyName == "IsDirty" && _appSettingsPresenter != null && _appSettingsPresenter.IsBlockingCommands)
            {
                // Only IsDirty changes drive exclusivity, and only when a presenter exists and
                // blocks commands.
                IsExclusive = IsDirty;
            }
        }
    }
}
