/*
 * Prism event that hands one NavigationButton to subscribers; the payload sets the button only in
 * its constructor and offers no public setter.
 */
using Prism.Events;
using VBECS.Contract.Models;

namespace VBECS.Contract.Events
{
    public class NavigationButtonChangedEvent : PubSubEvent<NavigationButtonChangedEventPayload>
    {
    }

    public class NavigationButtonChangedEventPayload
    {
        public NavigationButton NavigationButton { get; private set; }

        public NavigationButtonChangedEventPayload(NavigationButton navigationButton)
        {
            NavigationButton = navigationButton;
        }
    }
}
