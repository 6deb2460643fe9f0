using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Events;
using VBECS.Contract.Events;
using VBECS.Contract.Interfaces;
using VBECS.Contract.Models;

namespace VBECS.Module.Connect.Presenters
{
    /// <summary>
    /// Keeps the navigation buttons the modules add, in their sort order, and which one of them is active; a button whose
    /// views need VistA can be used only while the user is logged on to VistA
    /// </summary>
    public class NavigationBarPresenter : INavigationBarPresenter
    {
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// False until the first VistA login event arrives.
        /// </summary>
        private bool _isVistALoggedOn;

        /// <summary>
        /// Creates the presenter without buttons
        /// </summary>
        /// <param name="eventAggregator">For telling which button is selected</param>
        public NavigationBarPresenter( IEventAggregator eventAggregator )
        {
            _eventAggregator = eventAggregator;
            NavigationButtons = new ObservableCollection<NavigationButton>();
            // A login enables and a lost connection disables only the buttons that require VistA.
            eventAggregator.GetEvent<VistALinkLoginEvent>().Subscribe( payload => on_vista_connection_changed( true ) );
            eventAggregator.GetEvent<VistALinkConnectionLostEvent>().Subscribe( payload => on_vista_connection_changed( false ) );
        }

        private void on_vista_connection_changed( bool isVistALoggedOn )
        {
            _isVistALoggedOn = isVistALoggedOn;
            foreach ( var button in NavigationButtons.Where( x => x.RequiresVistA ) )
                button.CanExecute = isVistALoggedOn;
        }

        /// <summary>
        /// The buttons, ordered by their sort order
        /// </summary>
        public ObservableCollection<NavigationButton> NavigationButtons { get; }

        /// <summary>
        /// Adds a button whose views are shown in the configuration section region
        /// </summary>
        /// <param name="caption">The button's text and the section header</param>
        /// <param name="description">What the button opens</param>
        /// <param name="icon">The key of the button's image</param>
        /// <param name="viewUri">The names of the views the button stands for; the first is opened</param>
        /// <param name="isActive">Whether the button starts as the active one</param>
        /// <param name="requiresVistA">Whether the views need the VistA connection</param>
        /// <param name="vbecsExclusive">Whether the views belong to VBECS only</param>
        /// <param name="sortOrder">The button's place among the others</param>
        public void AddButton( string caption, string description, string icon, IList<Uri> viewUri, bool isActive, bool requiresVistA, bool vbecsExclusive, int sortOrder )
        {
            // Starts usable when it needs no VistA; otherwise it follows the current logon state.
            var button = new NavigationButton( caption, description, icon, "VbecsAdmin.ConfigurationSectionRegion", viewUri, isActive, requiresVistA, !requiresVistA || _isVistALoggedOn, vbecsExclusive, sortOrder );
            // Goes after every button with an equal or lower sort order, so equal orders keep the
            // order they were added in. With orders 1, 2, 2, a new 2 lands at index 3.
            NavigationButtons.Insert( NavigationButtons.Count( x => x.SortOrder <= sortOrder ), button );
        }

        /// <summary>
        /// Makes the button that stands for the view the only active one and publishes it in a NavigationButtonChangedEvent;
        /// null deactivates all buttons
        /// </summary>
        /// <param name="viewName">The view's name, or null</param>
        /// <exception cref="ArgumentException">No button stands for the view</exception>
        public void SelectButton( string viewName )
        {
            // Matches by exact OriginalString; the first button that lists the view wins.
            var button = NavigationButtons.FirstOrDefault( x => x.ViewUris.Any( v => v.OriginalString == viewName ) );
            // For null, no button matches, so every button is deactivated and nothing is
            // published.
            if ( button == null && viewName != null )
                throw new ArgumentException( $"No navigation button stands for the view '{viewName}'.", nameof(viewName) );

            // Afterwards at most one button is active.
            foreach ( var navigationButton in NavigationButtons )
                navigationButton.IsActive = navigationButton == button;

            if ( button != null )
                _eventAggregator.GetEvent<NavigationButtonChangedEvent>().Publish( new NavigationButtonChangedEventPayload( button ) );
        }
    }
}
