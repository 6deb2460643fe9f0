/*
 * Backs the home view. Each navigation to it clears the navigation bar's selection by passing null
 * to SelectButton. IsNavigationTarget returns true, so Prism reuses one instance.
 */
using Prism.Mvvm;
using Prism.Regions;
using VBECS.Contract.Interfaces;

namespace VBECS.Module.Connect.ViewModels
{
    public class HomeViewModel : BindableBase, INavigationAware
    {
        private readonly INavigationBarPresenter _navigationBarPresenter;

        public HomeViewModel( INavigationBarPresenter navigationBarPresenter )
        {
            _navigationBarPresenter = navigationBarPresenter;
        }

        public void OnNavigatedTo( NavigationContext navigationContext )
        {
            _navigationBarPresenter.SelectButton( null );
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
