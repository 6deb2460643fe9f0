/*
 * Base view model holding the busy, dirty and exclusive flags shared by field editors. Every
 * change raised through SetProperty passes through OnPropertyChanged into do_on_property_changed.
 * There, a change to IsDirty is copied into IsExclusive when the app settings ask for commands to
 * be blocked. Derived classes supply Reset.
 */
using Prism.Mvvm;
using VBECS.ClientDomain.Interfaces;
using VBECS.Contract.Interfaces;

namespace VBECS.ClientDomain.ViewModels
{
    /// <summary>
    /// base class for UpdateFieldViewModel
    /// </summary>
    public abstract class UpdateControlViewModel : BindableBase , IUpdateControlViewModel
    {
        /// <summary>
        /// May be null; in that case IsExclusive is never set from IsDirty here.
        /// </summary>
        private readonly IAppSettingsPresenter _appSettingsPresenter;

        private bool _isBusy;
        private bool _isDirty;
        private bool _isExclusive;


        protected UpdateControlViewModel(IAppSettingsPresenter appSettingsPresenter = null)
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
            base.OnPropertyChanged(propertyName);
            do_on_property_changed(propertyName);
        }

        /// <summary>
        /// Implement actions after PropertyChanged handling
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void do_on_property_changed(string propertyName = null)
        {
            // Returning early for IsExclusive prevents re-entry, since setting IsExclusive below
            // raises its own change notification, which comes back here.
            if (propertyName == "IsExclusive" || propertyName == "IsBusy") return;

            // Keep other ViewModels from calling commands if something is IsDirty
            if (propertyName == "IsDirty" && _appSettingsPresenter != null && _appSettingsPresenter.IsBlockingCommands)
            {
                // For example, with blocking on, IsDirty turning true sets IsExclusive true, and
                // IsDirty turning false clears it.
                IsExclusive = IsDirty;
            }
        }
    }
}
