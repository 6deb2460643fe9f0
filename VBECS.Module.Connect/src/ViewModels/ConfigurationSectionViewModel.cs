/*
 * Runs the configuration section that hosts the view chosen from the navigation bar. It handles
 * the back, refresh and home commands and keeps the section header in step with
 * NavigationButtonChangedEvent. When navigated to, it reads a ViewId parameter, selects that
 * button and loads its view into the button's target region. It uses two named regions,
 * VbecsAdmin.ConfigurationSectionRegion and VbecsAdmin.WorkspaceRegion, and shares the presenter's
 * NavigationButtons collection. Changing the visible view publishes CloseToastMessagesEvent. A
 * failed or refused load falls back to the back command.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using renrelio.vbecs.Control;
using Microsoft.Practices.ObjectBuilder2;
using Prism.Commands;
using Prism.Events;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Regions;
using VBECS.Contract.Events;
using VBECS.Contract.Interfaces;
using VBECS.Contract.Models;
using VBECS.Contract.Models.ToastMessage;

namespace VBECS.Module.Connect.ViewModels
{
    public class ConfigurationSectionViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly ILoggerFacade _logger;
        private readonly IEventAggregator _eventAggregator;
        private readonly INavigationBarPresenter _navigationBarPresenter;
        private NavigationButton _navigationButton;
        /// <summary>
        /// The same collection instance the presenter exposes, so IsActive changes made here reach
        /// the presenter's buttons.
        /// </summary>
        private readonly ObservableCollection<NavigationButton> _navigationButtons;
        private string _sectionHeader;

        public DelegateCommand NavigateBackCommand { get; }
        public DelegateCommand RefreshCommand { get; }
        public DelegateCommand GoHomeCommand { get; }

        public ConfigurationSectionViewModel( IRegionManager regionManager, INavigationBarPresenter navigationBarPresenter, ILoggerFacade logger, IEventAggregator eventAggregator )
        {
            _regionManager = regionManager;
            _logger = logger;
            _eventAggregator = eventAggregator;
            _navigationBarPresenter = navigationBarPresenter;
            _navigationButtons = _navigationBarPresenter.NavigationButtons;

            NavigateBackCommand = new DelegateCommand( on_navigate_back_command );
            RefreshCommand = new DelegateCommand( on_refresh_command );
            GoHomeCommand = new DelegateCommand( on_navigate_home_command );

            // Delivered on the UI thread because the handler sets SectionHeader, which raises
            // PropertyChanged for bound controls.
            eventAggregator.GetEvent<NavigationButtonChangedEvent>().Subscribe( on_navigation_button_changed, ThreadOption.UIThread );
        }

        /// <summary>
        /// Asks each active configuration view that confirms navigation whether it may be left,
        /// ANDing every answer into canLeave and stopping at the first refusal. An answer counts
        /// only if the view calls back before ConfirmNavigationRequest returns. A null navigation
        /// context is passed. With no active views, the result is true.
        /// </summary>
        private bool can_close_active_views()
        {
            var region = _regionManager.Regions[ "VbecsAdmin.ConfigurationSectionRegion" ];

            bool canLeave = true;
            if ( region.ActiveViews != null )
            {
                foreach ( var v in region.ActiveViews )
                {
                    v.Implements<IConfirmNavigationRequest>( item => item.ConfirmNavigationRequest( null, x => canLeave &= x ) );

                    if ( !canLeave )
                        break;
                }
            }

            return canLeave;
        }

        private void on_navigate_home_command()
        {
            // If any view refuses, the command does nothing: no navigation, and toasts stay open.
            if ( !can_close_active_views() )
                return;

            // Taken before navigating so that the callback can clear this region once the
            // workspace has switched to HomeView.
            var configurationRegion = _regionManager.Regions[ "VbecsAdmin.ConfigurationSectionRegion" ];

            _regionManager.RequestNavigate( "VbecsAdmin.WorkspaceRegion", new Uri( "HomeView", UriKind.Relative ), nr =>
            {
                if ( nr.Error != null )
                    _logger.Log( nr.Error.Message, Category.Exception, Priority.Medium );

                // Runs even when nr.Error is set. It deselects every button, clears the header,
                // empties the section journal and removes its views. ToList copies Views first
                // because Remove changes that collection during the loop.
                _navigationButtons.ForEach( x => x.IsActive = false );
                SectionHeader = null;

                configurationRegion.NavigationService.Journal.Clear();
                foreach ( var view in configurationRegion.Views.ToList() )
                    configurationRegion.Remove( view );
            } );


            // Published right after the request, whatever the navigation outcome.
            _eventAggregator.GetEvent<CloseToastMessagesEvent>().Publish( new CloseToastMessagesEventPayload( true ) );
        }

        private void on_navigation_button_changed( NavigationButtonChangedEventPayload payload )
        {
            // A null payload leaves the header unchanged.
            if ( payload != null )
            {
                _navigationButton = payload.NavigationButton;
                SectionHeader = _navigationButton.Caption;
            }
        }

        /// <summary>
        /// Closes toasts and broadcasts RefreshEvent first. It then refreshes each active view that
        /// supports IRefresh, but only when that view's CanRefresh returns true.
        /// </summary>
        private void on_refresh_command()
        {
            _eventAggregator.GetEvent<CloseToastMessagesEvent>().Publish( new CloseToastMessagesEventPayload( true ) );
            _eventAggregator.GetEvent<RefreshEvent>().Publish( new RefreshEventPayload() );

            var region = _regionManager.Regions[ "VbecsAdmin.ConfigurationSectionRegion" ];
            if ( region.ActiveViews == null )
                return;
            foreach ( var v in region.ActiveViews )
            {
                v.Implements<IRefresh>( item =>
                {
                    if ( item.CanRefresh() )
                        item.Refresh();
                } );
            }
        }

        /// <summary>
        /// Steps back inside the section when its journal allows this, otherwise leaves the section
        /// by stepping back in the workspace journal.
        /// </summary>
        private void on_navigate_back_command()
        {
            var configurationRegion = _regionManager.Regions[ "VbecsAdmin.ConfigurationSectionRegion" ];

            var configurationRegionNavigationService = configurationRegion.NavigationService;
            var internalNavigate = false;
            if ( configurationRegionNavigationService.Journal.CanGoBack )
            {
                // The first active view is compared before and after GoBack. If they are the same,
                // no move happened (for example, a view refused to be left), so toasts stay open.
                var referenceView = configurationRegion.ActiveViews?.FirstOrDefault();
                configurationRegionNavigationService.Journal.GoBack();

                object view = configurationRegion.ActiveViews?.FirstOrDefault();
                if ( !Equals( referenceView, view ) )
                    internalNavigate = true;
            }
            else
            {
                // The section journal is cleared before the workspace steps back, so re-entering
                // the section starts with no back history.
                configurationRegionNavigationService.Journal.Clear();
                var workspaceRegion = _regionManager.Regions[ "VbecsAdmin.WorkspaceRegion" ];
                workspaceRegion.NavigationService.Journal.GoBack();

                internalNavigate = true;
            }

            if ( internalNavigate )
                _eventAggregator.GetEvent<CloseToastMessagesEvent>().Publish( new CloseToastMessagesEventPayload( true ) );
        }

        public string SectionHeader
        {
            get => _sectionHeader;
            // Private setter: only the NavigationButtonChangedEvent handler and the home command
            // change the header.
            private set => SetProperty( ref _sectionHeader, value );
        }

        public void OnNavigatedTo( NavigationContext navigationContext )
        {
            string viewId = navigationContext.Parameters[ "ViewId" ]?.ToString();
            // Navigations without a ViewId parameter leave the section as it is.
            if ( viewId == null )
                return;
            try
            {
                _navigationBarPresenter.SelectButton( viewId );
            }
            catch ( Exception )
            {
                // If selecting the button throws, the section steps back first and then rethrows,
                // so the caller still sees the error.
                on_navigate_back_command();
                throw;
            }

            // Single throws unless exactly one button lists viewId among its URIs, compared by
            // OriginalString with exact text. For example, ViewId "HelpAbout" matches only the
            // About button, whose URI is "HelpAbout".
            var navigationButton = _navigationButtons.Single( x => x.ViewUris.Any( v => v.OriginalString == viewId ) );

            // The incoming parameters are forwarded, so the target view receives the same ViewId
            // and any other values.
            _regionManager.RequestNavigate( navigationButton.TargetRegionName, new Uri( viewId, UriKind.RelativeOrAbsolute ), nr =>
                {
                    if ( nr.Error != null )
                    {
                        _logger.Log( nr.Error.Message, Category.Exception, Priority.Medium );
                        // Besides the log entry, the user sees an error toast naming the button's
                        // caption.
                        _eventAggregator.GetEvent<AddToastMessageEvent>().Publish( new AddToastMessageEventPayload( new ErrorToastMessage( Guid.NewGuid(), "Error",
                            $"Can't navigate to {navigationButton.Caption} view. Error: " + nr.Error.Message ) ) );
                    }

                    // A Result of false or null (failed or cancelled) steps back out of the
                    // half-finished move.
                    if ( nr.Result != true )
                        on_navigate_back_command();
                },
                navigationContext.Parameters );
        }

        public bool IsNavigationTarget( NavigationContext navigationContext )
        {
            // Returning true makes Prism reuse this instance for every navigation to the section
            // instead of creating a new one.
            return true;
        }

        public void OnNavigatedFrom( NavigationContext navigationContext )
        {
        }
    }
}
