// Stand-in for Prism 6 (not served here): region navigation (confirm, navigate from/to, journal).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Prism.Regions
{
    /// <summary>
    /// Navigates one region: asks the active views (or their DataContexts) that are
    /// <see cref="IConfirmNavigationRequest"/>, tells the active ones they are navigated from, reuses
    /// a view of the region whose type name is the target and that accepts the request (or resolves a
    /// new one by name), shows it, records the journal, and tells it it is navigated to.
    /// </summary>
    internal sealed class RegionNavigationService : IRegionNavigationService
    {
        private readonly Region _region;
        private readonly RegionManager _regionManager;
        private readonly RegionNavigationJournal _journal;

        public RegionNavigationService(Region region, RegionManager regionManager)
        {
            _region = region;
            _regionManager = regionManager;
            _journal = new RegionNavigationJournal(this);
        }

        public IRegionNavigationJournal Journal => _journal;

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var context = new NavigationContext(this, target, navigationParameters);
            var completed = false;
            void Complete(NavigationResult result)
            {
                if (!completed)
                {
                    completed = true;
                    navigationCallback?.Invoke(result);
                }
            }

            try
            {
                if (target == null)
                {
                    throw new ArgumentNullException(nameof(target));
                }

                var activeViews = _region.ActiveViews.ToArray();
                var confirmers = ViewsAndDataContexts<IConfirmNavigationRequest>(activeViews).ToList();
                Confirm(confirmers, 0, context, canNavigate =>
                {
                    if (canNavigate)
                    {
                        Complete(Navigate(context, activeViews));
                    }
                    else
                    {
                        Complete(new NavigationResult(context, false));
                    }
                });
            }
            catch (Exception error) when (!completed)
            {
                Complete(new NavigationResult(context, error));
            }
        }

        private NavigationResult Navigate(NavigationContext context, object[] activeViews)
        {
            try
            {
                foreach (var navigationAware in ViewsAndDataContexts<INavigationAware>(activeViews))
                {
                    navigationAware.OnNavigatedFrom(context);
                }

                // Unlike Prism, no view that has been navigated away from is removed from the
                // region here, even one whose IRegionMemberLifetime.KeepAlive is false.
                var view = LoadView(context);
                _region.Activate(view);
                _journal.Record(context.Uri, context.Parameters);
                foreach (var navigationAware in ViewsAndDataContexts<INavigationAware>(new[] { view }))
                {
                    navigationAware.OnNavigatedTo(context);
                }

                return new NavigationResult(context, true);
            }
            catch (Exception error)
            {
                return new NavigationResult(context, error);
            }
        }

        private object LoadView(NavigationContext context)
        {
            var name = context.Uri.OriginalString;
            var existing = _region.Views.FirstOrDefault(view =>
                (view.GetType().Name == name || view.GetType().FullName == name)
                && ViewsAndDataContexts<INavigationAware>(new[] { view }).All(n => n.IsNavigationTarget(context)));
            if (existing != null)
            {
                return existing;
            }

            var newView = _regionManager.ResolveNavigationTarget(name);
            _region.Add(newView);
            return newView;
        }

        private static void Confirm(IList<IConfirmNavigationRequest> confirmers, int index, NavigationContext context, Action<bool> done)
        {
            if (index == confirmers.Count)
            {
                done(true);
                return;
            }

            confirmers[index].ConfirmNavigationRequest(context, canNavigate =>
            {
                if (canNavigate)
                {
                    Confirm(confirmers, index + 1, context, done);
                }
                else
                {
                    done(false);
                }
            });
        }

        private static IEnumerable<T> ViewsAndDataContexts<T>(IEnumerable<object> views) where T : class
        {
            foreach (var view in views)
            {
                if (view is T viewAsT)
                {
                    yield return viewAsT;
                }

                if (view is FrameworkElement element && !ReferenceEquals(element.DataContext, view) && element.DataContext is T dataContextAsT)
                {
                    yield return dataContextAsT;
                }
            }
        }
    }

    /// <summary>
    /// The back history of one region: each successful navigation pushes the previous entry;
    /// <see cref="GoBack"/> navigates to the top entry and pops it once that navigation succeeded.
    /// </summary>
    internal sealed class RegionNavigationJournal : IRegionNavigationJournal
    {
        private readonly RegionNavigationService _navigationService;
        private readonly Stack<KeyValuePair<Uri, NavigationParameters>> _backStack = new Stack<KeyValuePair<Uri, NavigationParameters>>();
        private KeyValuePair<Uri, NavigationParameters>? _current;
        private bool _navigatingBack;

        public RegionNavigationJournal(RegionNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public bool CanGoBack => _backStack.Count > 0;

        /// <summary>
        /// Unlike Prism's journal, the entry being left is dropped rather than pushed onto a
        /// forward stack, so a back navigation cannot be undone by going forward.
        /// </summary>
        public void GoBack()
        {
            if (!CanGoBack)
            {
                return;
            }

            var entry = _backStack.Peek();
            _navigatingBack = true;
            _navigationService.RequestNavigate(entry.Key, result =>
            {
                _navigatingBack = false;
                if (result.Result == true)
                {
                    _backStack.Pop();
                    _current = entry;
                }
            }, entry.Value);
        }

        public void Clear()
        {
            _current = null;
            _backStack.Clear();
        }

        internal void Record(Uri uri, NavigationParameters parameters)
        {
            if (_navigatingBack)
            {
                return;
            }

            if (_current != null)
            {
                _backStack.Push(_current.Value);
            }

            _current = new KeyValuePair<Uri, NavigationParameters>(uri, parameters);
        }
    }
}
