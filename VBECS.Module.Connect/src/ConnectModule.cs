/*
 * Registers this module's presenter and views with the Unity container when Prism initializes the
 * module. It then adds an About button to the shared navigation bar and navigates the workspace
 * region to the home view. The navigation bar presenter gets a container-controlled lifetime, so
 * each later resolve from this container returns the same instance. Views are registered as object
 * under string names so that Prism region navigation can build them from a relative URI of the
 * same text.
 */
using System;
using Unity;
using Unity.Lifetime;
using Prism.Logging;
using Prism.Modularity;
using Prism.Regions;
using VBECS.Contract.Interfaces;
using VBECS.Module.Connect.Presenters;
using VBECS.Module.Connect.Views;
using VBECS.Module.Connect.Views.Examples;

namespace VBECS.Module.Connect
{
    [Module( ModuleName = "VBECS.Module.Connect" )]
    public class ConnectModule : IModule
    {
        private readonly IUnityContainer _container;
        private readonly ILoggerFacade _logger;
        private readonly IRegionManager _regionManager;

        public ConnectModule( IUnityContainer container, ILoggerFacade logger, IRegionManager regionManager )
        {
            _logger = logger;
            _container = container;
            _regionManager = regionManager;
        }

        public void Initialize()
        {
            _logger.Log( "Initialize: VBECS.Module.Connect Module", Category.Debug, Priority.Low );

            _container.RegisterType<INavigationBarPresenter, NavigationBarPresenter>( new ContainerControlledLifetimeManager() );

            var registry = _container.Resolve<IRegionViewRegistry>();

            // These names are the URI strings used for navigation; "HomeView" is the target of the
            // RequestNavigate call at the end of this method.
            _container.RegisterType<object, HomeView>( "HomeView" );
            _container.RegisterType<object, ConfigurationSectionView>( "ConfigurationSectionView" );
            _container.RegisterType<object, NavigationButtonsView>( "NavigationButtons" );

            // View discovery: NavigationButtonsView is created and shown whenever the home region
            // appears, with no explicit navigation.
            registry.RegisterViewWithRegion( "VbecsAdmin.HomeRegion", typeof(NavigationButtonsView) );
            _container.RegisterType<object, HelpAboutView>( "HelpAbout" );

            // The button's single URI "HelpAbout" matches the named registration just above, so
            // choosing this button resolves HelpAboutView.
            _container.Resolve<INavigationBarPresenter>().AddButton( "About", "Information about the VBECS Administrator application", "HelpButtonImage",
                new[] {new Uri( "HelpAbout", UriKind.RelativeOrAbsolute )}, false, false, true, 1 );

            // A failed initial navigation is only logged; initialization continues without
            // throwing.
            _regionManager.RequestNavigate( "VbecsAdmin.WorkspaceRegion", new Uri( "HomeView", UriKind.Relative ), nr =>
            {
                if ( nr.Error != null )
                    _logger.Log( nr.Error.Message, Category.Exception, Priority.Medium );
            } );
        }
    }
}
