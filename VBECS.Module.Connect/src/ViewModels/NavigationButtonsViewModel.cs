using System;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Commands;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Regions;
using VBECS.Contract.Interfaces;
using VBECS.Contract.Models;

namespace VBECS.Module.Connect.ViewModels
{
    /// <summary>
    /// The navigation buttons of the home page; a click opens the configuration section on the button's first view
    /// </summary>
    public class NavigationButtonsViewModel : BindableBase
    {
        private readonly IRegionManager _regionManager;
        private readonly ILoggerFacade _logger;

        /// <summary>
        /// The navigation bar's buttons
        /// </summary>
        public ObservableCollection<NavigationButton> NavigationButtons { get; }

        /// <summary>
        /// Opens the clicked button's first view
        /// </summary>
        public DelegateCommand<NavigationButton> NavigateCommand { get; }

        /// <summary>
        /// Creates the view model over the navigation bar's buttons
        /// </summary>
        public NavigationButtonsViewModel( INavigationBarPresenter navigationBarPresenter, IRegionManager regionManager, ILoggerFacade logger )
        {
            _regionManager = regionManager;
            _logger = logger;
            // Keeps the collection the presenter returns instead of copying it, so this view model
            // and the presenter share the same button objects.
            NavigationButtons = navigationBarPresenter.NavigationButtons;

            NavigateCommand = new DelegateCommand<NavigationButton>( on_navigate_command );
        }

        /// <summary>
        /// Opens only the button's first view. First throws if the button has no view URIs.
        /// </summary>
        private void on_navigate_command( NavigationButton navigationButton )
        {
            var parameters = new NavigationParameters();
            // ConfigurationSectionViewModel.OnNavigatedTo reads this key, so the two names must
            // match.
            parameters.Add( "ViewId", navigationButton.ViewUris.First().OriginalString );

            _regionManager.RequestNavigate( "VbecsAdmin.WorkspaceRegion", new Uri( "ConfigurationSectionView", UriKind.Relative ), nr =>
            {
                // A navigation error is only logged; the user sees no message.
                if ( nr.Error != null )
                    _logger.Log( nr.Error.Message, Category.Exception, Priority.Medium );
            }, parameters );
        }
    }
}
