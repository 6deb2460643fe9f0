/*
 * Builds the settings page: a single switch that controls whether commands run in blocking mode.
 * IsExclusive is read once from the app settings presenter in the constructor and seeds the
 * switch. The switch receives the presenter itself.
 */
using System.Collections.ObjectModel;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using VBECS.ClientDomain.ViewModels;
using VBECS.Contract.Interfaces;

namespace VBECS.Module.Connect.ViewModels
{
    public class SettingsViewModel : BindableBase, INavigationAware
    {
        private ObservableCollection<UpdateControlViewModel> _innerViewModels;
        private bool _isExclusive;

        public ObservableCollection<UpdateControlViewModel> InnerViewModels
        {
            get { return _innerViewModels; }
            set { SetProperty( ref _innerViewModels, value ); }
        }

        public bool IsExclusive
        {
            get { return _isExclusive; }
            set { SetProperty( ref _isExclusive, value ); }
        }

        public SettingsViewModel( IAppSettingsPresenter appSettingsPresenter, IEventAggregator eventAggregator )
        {
            IsExclusive = appSettingsPresenter.IsBlockingCommands;
            
            // The label lambda picks the caption from the switch's current value: true gives "Make
            // Blocking", false gives "Make non-Blocking". confirmChange is null. IsExclusive here
            // is a copy taken at construction; the switch does not update it.
            InnerViewModels = new ObservableCollection<UpdateControlViewModel>
            {
                new UpdateSwitchFieldViewModel( IsExclusive, "Controls Update Mode", b => b ? "Make Blocking" : "Make non-Blocking", vm => true,
                    confirmChange: null, appSettingsPresenter: appSettingsPresenter)
            };
        }

        public void OnNavigatedTo( NavigationContext navigationContext )
        {
        }

        public bool IsNavigationTarget( NavigationContext navigationContext )
        {
            return true;
        }

        public void OnNavigatedFrom( NavigationContext navigationContext )
        {
        }
    }
}
